using System;
using Telneria.Helpers;
using Telneria.Models.Api;
using Telneria.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Pages.Locations
{
    /// <summary>
    /// Edits a location's address, e-mail and phone (country prefix and number) and may move its
    /// registered position to the phone's; saving sends only what changed.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LocationContactsPage : ContentPage
    {
        public static string TAG = "LocationContactsPage";
        private readonly LocationViewModel _viewModel;

        public LocationContactsPage(LocationViewModel viewModel)
        {
            _viewModel = viewModel;
            // Splits the stored phone number into its country prefix and the rest.
            _viewModel.CountryCodeListUpdate();
            BindingContext = _viewModel;
            InitializeComponent();
            if (_viewModel.SelectedIndexCountry != null)
            {
                CountryPicker.SelectedIndex = (int) _viewModel.SelectedIndexCountry;
            }
        }

        private void OnCountrySelected(object sender, EventArgs e)
        {
            _viewModel.SelectedIndexCountry = CountryPicker.SelectedIndex < 0 ? (int?) null : CountryPicker.SelectedIndex;
        }

        /// <summary>Takes the phone's position as the location's registered one (sent on save).</summary>
        private void OnMyPositionClicked(object sender, EventArgs e)
        {
            CommonHelper.ManageDoubleClick(() =>
            {
                if (GeolocationHelper.MyPosition == null || !GeolocationHelper.IsMyPositionReal())
                {
                    _viewModel.Error = TranslationHelper.Translate("generic_geolocating_error");
                    return;
                }

                _viewModel.LocationPosition = GeoPosition.FromLocation(GeolocationHelper.MyPosition);
                _viewModel.SetMapSource(_viewModel.LocationPosition.latitude, _viewModel.LocationPosition.longitude);
            });
        }
    }
}
