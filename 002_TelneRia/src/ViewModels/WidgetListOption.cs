/*
 * Wraps the page a widget list entry opens. ExecuteAction ignores calls when no page is set or
 * while an earlier navigation is still being awaited.
 */
using Xamarin.Forms;

namespace Telneria.ViewModels
{
    internal class WidgetListOption
    {
        private bool running;

        public WidgetListOption(Page page)
        {
            Page = page;
        }

        public Page Page { get; set; }

        public async void ExecuteAction()
        {
            if (Page == null || running) return;
            running = true;
            await App.NavigationService.NavigateAsync(Page, true);
            running = false;
        }
    }
}
