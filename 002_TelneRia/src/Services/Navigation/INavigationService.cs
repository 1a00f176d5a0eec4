using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Telneria.Services.Navigation
{
    /// <summary>
    /// How pages are shown: a stack of navigation layers (each modal opens one), the pages pushed
    /// on the top layer, and one popup at a time above them.
    /// </summary>
    public interface INavigationService
    {
        Page SetRootPage(Page root);

        Task GoBack(uint times = 1, bool animated = true);

        Task PushToStartOfModal(Page page);

        Task NavigateAsync(Page page, bool animated = true);

        Task NavigateModalAsync(Page page, bool animated = true);

        Task PopLastModal();

        Page GetCurrentPage();

        NavigationPage GetCurrentNavigationPage();

        void CloseApplication();

        bool IsCurrentPage(Page page);

        Task NavigateAsyncWithClear(Page page, bool animated = true, bool removeAll = false);

        Task RemoveBackPage();

        void RemoveBackPages();

        Task PushPopup(PopupPage page, bool animate = true);

        Task PopPopup(bool animate = true);

        Task PopAllPopup(bool animate = true);

        Task RemovePopupPage(PopupPage page, bool animate = true);

        void PrintStatus();
    }
}
