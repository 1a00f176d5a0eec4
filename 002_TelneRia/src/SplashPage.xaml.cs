/*
 * Shows a splash page that, on its first appearance, binds a new UserViewModel whose
 * generic-action callback reports a geolocation error and closes the app, then starts login and a
 * position request.
 */
using System;
using System.ComponentModel;
using Telneria.Helpers;
using Telneria.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria
{
    [DesignTimeVisible(false)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SplashPage : ContentPage
    {
        private UserViewModel userViewModel;
        /// <summary>
        /// Appearing can fire again when the page returns to view, so this flag keeps the view
        /// model creation and login from repeating.
        /// </summary>
        private bool isFirstTimeAppearing = true;

        public static string TAG = "SplashPage";

        public SplashPage()
        {
            InitializeComponent();

            Appearing += OnAppearing;
        }

        private void OnAppearing(object e, EventArgs o)
        {
            if (isFirstTimeAppearing)
            {
                BindingContext = userViewModel = new UserViewModel(UserViewModel.Mode.WITH_GENERIC_ACTION, async (object b) =>
                {
                    await DisplayAlert(TranslationHelper.Translate("generic_geolocating_error"), TranslationHelper.Translate("generic_geolocating_error_description"), CommonHelper.ToInvarianTitleCase(TranslationHelper.Translate("generic_ok")));
                    App.NavigationService.CloseApplication();
                });

                // Cleared before the calls below so that a later Appearing event skips the whole
                // block.
                isFirstTimeAppearing = false;
                userViewModel.GetPositionAndLogin();
                GeolocationHelper.GetPositionAsync();
            }
        }

        /// <summary>
        /// Does the same as the callback given to UserViewModel: waits for the alert to be
        /// dismissed, then closes the app.
        /// </summary>
        private async void OnActionGeneric(object o)
        {
            await DisplayAlert(TranslationHelper.Translate("generic_geolocating_error"),TranslationHelper.Translate("generic_geolocating_error_description"), CommonHelper.ToInvarianTitleCase(TranslationHelper.Translate("generic_ok")));
            App.NavigationService.CloseApplication();
        }
    }
}
