/*
 * Popup page whose OK handler closes all open popups through App.NavigationService, passing that
 * call through CommonHelper.ManageDoubleClick rather than invoking it directly.
 */
using Telneria.Helpers;
using Rg.Plugins.Popup.Pages;
using System;
using Xamarin.Forms.Xaml;

namespace Telneria.Pages.SignUp
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DoubleUserPopup : PopupPage
    {
        public DoubleUserPopup()
        {
            // Builds the controls declared in this page's XAML.
            InitializeComponent();
        }

        private void OnOkButtonClicked(object sender, EventArgs e) =>
            CommonHelper.ManageDoubleClick(() => App.NavigationService.PopAllPopup(true));
    }
}
