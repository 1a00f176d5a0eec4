/*
 * Tracks one NavigationPage per modal layer on a stack, with the root layer at the bottom and the
 * newest modal on top. Ordinary pushes and pops act on the top layer's own navigation stack. A
 * modal push wraps the page in a new NavigationPage, presents it, and pushes it here, so this
 * stack mirrors Xamarin's modal stack. Popups go through Rg.Plugins.Popup instead. The extension
 * methods log each navigation event and then print the whole stack through PrintStatus.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Telneria.Helpers;
using Telneria.Interfaces;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Telneria.Services.Navigation
{
    public class ViewNavigationService : INavigationService
    {
        public const string LogTag = "NavigationService";
        /// <summary>
        /// Peek throws on an empty stack, so SetRootPage must run before any other navigation call.
        /// </summary>
        private readonly Stack<NavigationPage> _navigationPageStack = new Stack<NavigationPage>();
        private NavigationPage CurrentNavigationPage => _navigationPageStack.Peek();

        /// <summary>
        /// Drops all layers and returns the new root wrapper to the caller.
        /// </summary>
        public Page SetRootPage(Page root)
        {
            _navigationPageStack.Clear();
            var rootNavigationPage = new NavigationPage(root);
            _navigationPageStack.Push(rootNavigationPage);
            return rootNavigationPage;
        }

        /// <summary>
        /// Each step pops within the top layer if it holds more than one page, or otherwise closes
        /// that modal layer. Example: root [A] with modal [B, C] and times 2 pops C, then closes
        /// the modal.
        /// </summary>
        public async Task GoBack(uint times = 1, bool animated = true)
        {
            for (var i = 0; i < times; i++)
            {
                if (CurrentNavigationPage.Navigation.NavigationStack.Count > 1)
                    await CurrentNavigationPage.LoggedPop();
                else if (_navigationPageStack.Count > 1)
                {
                    await CurrentNavigationPage.LoggedPopModal();
                    _navigationPageStack.Pop();
                }
                else
                    await CurrentNavigationPage.LoggedPop();
            }
        }

        /// <summary>
        /// Example: layer [A, B] becomes [P, A, B], and popping to root leaves only [P].
        /// </summary>
        public async Task PushToStartOfModal(Page page)
        {
            CurrentNavigationPage.Navigation.InsertPageBefore(
                page,
                CurrentNavigationPage.Navigation.NavigationStack.First());

            await CurrentNavigationPage.Navigation.PopToRootAsync();
        }

        /// <summary>
        /// Pushing another instance of the current page's type is ignored.
        /// </summary>
        public async Task NavigateAsync(Page page, bool animated = true)
        {
            if (IsCurrentPage(page)) return;

            await CurrentNavigationPage.LoggedPush(page);
        }

        /// <summary>
        /// The modal is presented from the current layer first, and only then does the new wrapper
        /// become the top layer.
        /// </summary>
        public async Task NavigateModalAsync(Page page, bool animated = true)
        {
            if (IsCurrentPage(page)) return;

            var pg = new NavigationPage(page);

            await CurrentNavigationPage.LoggedPushModal(pg);

            _navigationPageStack.Push(pg);
        }

        /// <summary>
        /// The root layer is never removed.
        /// </summary>
        public async Task PopLastModal()
        {
            if (_navigationPageStack.Count > 1)
            {
                await CurrentNavigationPage.LoggedPopModal();
                _navigationPageStack.Pop();
            }
        }

        /// <summary>
        /// The top page of the current layer's navigation stack.
        /// </summary>
        public Page GetCurrentPage()
        {
            var index = CurrentNavigationPage.Navigation.NavigationStack.Count - 1;
            return CurrentNavigationPage.Navigation.NavigationStack[index];
        }

        public NavigationPage GetCurrentNavigationPage()
        {
            return CurrentNavigationPage;
        }

        public void CloseApplication() => Process.GetCurrentProcess().Kill();

        /// <summary>
        /// Compares short type names only, so same-named classes in different namespaces count as
        /// the same page.
        /// </summary>
        public bool IsCurrentPage(Page page)
        {
            return page.GetType().Name.Equals(CurrentNavigationPage.CurrentPage.GetType().Name);
        }

        /// <summary>
        /// Pushes, then removes either the page just below the new one or all earlier pages in the
        /// current layer. Other modal layers are untouched.
        /// </summary>
        public async Task NavigateAsyncWithClear(Page page, bool animated = true, bool removeAll = false)
        {
            if (IsCurrentPage(page)) return;

            await CurrentNavigationPage.LoggedPush(page);

            if (removeAll)
                RemoveBackPages();
            else
                await RemoveBackPage();
        }

        /// <summary>
        /// Removes the second-to-last page; with only one page it does nothing.
        /// </summary>
        public async Task RemoveBackPage()
        {
            if (CurrentNavigationPage.Navigation.NavigationStack.Count - 2 >= 0)
                CurrentNavigationPage.Navigation.RemovePage(
                    CurrentNavigationPage.Navigation.NavigationStack[
                        CurrentNavigationPage.Navigation.NavigationStack.Count - 2
                    ]
                );
        }

        /// <summary>
        /// Repeats until only the top page remains, for example [A, B, C] becomes [C].
        /// </summary>
        public void RemoveBackPages()
        {
            while (CurrentNavigationPage.Navigation.NavigationStack.Count - 2 >= 0)
                CurrentNavigationPage.Navigation.RemovePage(
                    CurrentNavigationPage.Navigation.NavigationStack[
                        CurrentNavigationPage.Navigation.NavigationStack.Count - 2
                    ]
                );
        }

        /// <summary>
        /// Only one popup at a time: the push is skipped while any popup is open.
        /// </summary>
        public async Task PushPopup(PopupPage page, bool animate = true)
        {
            if (PopupNavigation.Instance.PopupStack.Count == 0)
                await PopupNavigation.Instance.PushAsync(page, animate);
        }

        public async Task PopPopup(bool animate = true)
        {
            if (PopupNavigation.Instance.PopupStack.Count > 0)
                await PopupNavigation.Instance.PopAsync(animate);
        }

        public async Task PopAllPopup(bool animate = true)
        {
            await PopupNavigation.Instance.PopAllAsync(animate);
        }

        public async Task RemovePopupPage(PopupPage page, bool animate = true)
        {
            await PopupNavigation.Instance.RemovePageAsync(page, animate);
        }

        /// <summary>
        /// Stack enumeration runs from top to bottom, so the newest modal layer is printed first.
        /// </summary>
        public void PrintStatus()
        {
            Console.WriteLine();
            LogHelper.D(LogTag, "╔═NAVIGATION-SERVICE-STATUS══════════════════════════");
            foreach (var nav in _navigationPageStack)
            {
                foreach (var p in nav.Pages) LogHelper.D(LogTag, $"║<{p}>");
                LogHelper.D(LogTag, "║-END-MODAL-");
            }

            LogHelper.D(LogTag, "╚═END-NAVIGATION-SERVICE-STATUS═════════════════════");
        }
    }

    /// <summary>
    /// Each method awaits the navigation call, then prints the layer stack when the app's service
    /// is this class.
    /// </summary>
    public static class NavigationPageExt
    {
        public const string LogTag = "NavigationSrvcExt";

        public static async Task LoggedPop(this NavigationPage page)
        {
            LogHelper.D(LogTag, "║EVENT: pop");
            await page.Navigation.PopAsync();
            (App.NavigationService as ViewNavigationService)?.PrintStatus();
        }

        public static async Task LoggedPush(this NavigationPage page, Page p)
        {
            LogHelper.D(LogTag, "║EVENT: push");
            await page.Navigation.PushAsync(p);
            (App.NavigationService as ViewNavigationService)?.PrintStatus();
        }

        public static async Task LoggedPopModal(this NavigationPage page)
        {
            LogHelper.D(LogTag, "║EVENT: popModal");
            await page.Navigation.PopModalAsync();
            (App.NavigationService as ViewNavigationService)?.PrintStatus();
        }

        public static async Task LoggedPushModal(this NavigationPage page, Page p)
        {
            LogHelper.D(LogTag, "║EVENT: pushModal");
            await page.Navigation.PushModalAsync(p);
            (App.NavigationService as ViewNavigationService)?.PrintStatus();
        }
    }
}
