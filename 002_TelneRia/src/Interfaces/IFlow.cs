using System.Threading.Tasks;

namespace Telneria.Interfaces
{
    /// <summary>
    /// A decision flow: given what just happened, it opens the page that comes next.
    /// </summary>
    public interface IFlow<T>
    {
        Task NextAsync(T action);
    }
}
