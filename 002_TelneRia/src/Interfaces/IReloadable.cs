using System.Threading.Tasks;

namespace Telneria.Interfaces
{
    /// <summary>
    /// A widget that can fetch its data again; the result tells whether the reload succeeded.
    /// </summary>
    public interface IReloadable
    {
        Task<bool> Reload();
    }
}
