using System.Threading.Tasks;

namespace Telneria.Interfaces
{
    /// <summary>
    /// The view model of one step of a process (wizard): it moves the process forward, back or closes it.
    /// </summary>
    public interface IProcessViewModel
    {
        Task Next();

        Task Back();

        Task Close();
    }
}
