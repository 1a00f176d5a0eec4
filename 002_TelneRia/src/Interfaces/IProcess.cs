using System.Threading.Tasks;

namespace Telneria.Interfaces
{
    /// <summary>
    /// A wizard of pages: each step tells the process it is done (Next) or goes back (Previous)
    /// with its tag, and the process decides which page comes next.
    /// </summary>
    public interface IProcess
    {
        Task Next(string tag = null, bool animated = true);

        Task Previous(string tag);

        Task CloseProcess();
    }
}
