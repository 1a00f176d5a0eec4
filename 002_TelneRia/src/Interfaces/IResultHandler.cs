using System.Threading.Tasks;

namespace Telneria.Interfaces
{
    /// <summary>
    /// A wizard step that produces a result: the step stores it with SetResult (which moves the
    /// process on) and later steps read it back with GetResult.
    /// </summary>
    public interface IResultHandler<T>
    {
        Task SetResult(T result);

        T GetResult();
    }
}
