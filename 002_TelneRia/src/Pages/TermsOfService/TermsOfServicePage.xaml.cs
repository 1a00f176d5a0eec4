/*
 * Shows the terms of service in a web view backed by a base-mode user view model, either read-only
 * or as a step the user must submit.
 */
using Telneria.ViewModels;
using Xamarin.CommunityToolkit.Markup;
using Xamarin.Forms;

namespace Telneria.Pages.TermsOfService
{
    public partial class TermsOfServicePage : ContentPage
    {
        public static string TAG = nameof(TermsOfServicePage);

        private readonly UserViewModel userViewModel;

        public TermsOfServicePage(bool readOnly = false)
        {
            InitializeComponent();

            BindingContext = userViewModel = new UserViewModel(UserViewModel.Mode.BASE, null);

            Webview.Source = userViewModel.TermsOfServiceSource;

            NavigationPage.SetHasNavigationBar(this, readOnly);
            SubmitContainer.IsVisible = !readOnly;
        }

        protected override bool OnBackButtonPressed()
        {
            // The submit area shows only when not read-only, so back closes the app there; base
            // handling still runs after.
            if(SubmitContainer.IsVisible)
            {
                App.NavigationService.CloseApplication();
            }

            return base.OnBackButtonPressed();
        }
    }
}
