/*
 * Hosts the flyout shell: it registers itself globally and hands itself to the menu, which later
 * swaps in detail pages and closes the drawer.
 */
using Telneria.Pages.Main.Flyout;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Pages.Main
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FlyoutMenuPage : FlyoutPage, IFlyoutMenuMask
    {
        public FlyoutMenuPage()
        {
            this.InitializeComponent();
            App.FlyoutMenuPage = this;
            this.FMenu.Init(this);
        }

        public void SetDetail(NavigationPage page)
        {
            this.Detail = page;
            // Closes the drawer so the new detail page is visible.
            this.IsPresented = false;
        }

        public void Hide()
        {
            this.IsPresented = false;
        }
    }
}
