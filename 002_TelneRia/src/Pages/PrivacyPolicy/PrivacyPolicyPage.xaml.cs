/*
 * Shows the privacy policy in a web view bound to a base-mode user view model. The readOnly flag
 * decides two things: the navigation bar appears only when read-only, and the submit area appears
 * only when not. While the submit area is visible, back requests closing the application.
 */
using Telneria.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Pages.PrivacyPolicy
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrivacyPolicyPage : ContentPage
    {
        public static string TAG = nameof(PrivacyPolicyPage);

        private readonly UserViewModel userViewModel;

        public PrivacyPolicyPage(bool readOnly = false)
        {
            InitializeComponent();
            BindingContext = userViewModel = new UserViewModel(UserViewModel.Mode.BASE);
            Webview.Source = userViewModel.PrivacyPolicySource;
            NavigationPage.SetHasNavigationBar(this, readOnly);
            SubmitContainer.IsVisible = !readOnly;
        }

        protected override bool OnBackButtonPressed()
        {
            // Submit visibility mirrors !readOnly, so only the submit mode closes the application;
            // the base result is still returned.
            if (SubmitContainer.IsVisible) {
                App.NavigationService.CloseApplication();
            }
            return base.OnBackButtonPressed();
        }
    }
}
