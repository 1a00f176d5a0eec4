/*
 * Map page for choosing a location's position. It starts from the view model's current address and
 * position. It pins the first geocoder match of a searched address. On confirm it writes the
 * address, the pinned position and the map source back to the LocationStepViewModel, then goes
 * back. The position field holds whatever the last pin placed, and that is what confirm saves.
 */
using System;
using System.Linq;
using Telneria.Helpers;
using Telneria.Models.Api;
using Telneria.ViewModels.AssociationProcess;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.Xaml;

namespace Telneria.Pages.Locations
{
    /// <summary>
    /// Places a new location on the map: the address searched (or the position it starts from) is
    /// pinned, and saving hands position and address back to the location step.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LocationMapPicker : ContentPage
    {
        private readonly LocationStepViewModel viewModel;
        /// <summary>
        /// The last pinned position. Every PlacePin call sets it, and confirm saves only this
        /// value.
        /// </summary>
        private Position position;

        public LocationMapPicker(LocationStepViewModel viewModel)
        {
            this.viewModel = viewModel;
            InitializeComponent();
            AddressSearchBar.Text = viewModel.LocationAddress?.fullAddress;
            var start = viewModel.LocationPosition;
            // Without a stored position the pin starts at latitude 0, longitude 0.
            PlacePin(start != null ? new Position(start.latitude, start.longitude) : new Position(0, 0));
            ContentPageHelper.SetFullScreenMode(this, true);
        }

        /// <summary>
        /// Replaces any existing pin with a single new one and centres the map on it with a
        /// 0.3-mile radius, without animation.
        /// </summary>
        private void PlacePin(Position newPosition)
        {
            position = newPosition;
            PickerMap.Pins.Clear();
            // The label reads the search bar at the moment of placing. It is an empty string when
            // the bar is null, and the constructor fills the bar before the first pin.
            PickerMap.Pins.Add(new Pin { Label = AddressSearchBar.Text ?? string.Empty, Position = position });
            PickerMap.MoveToRegion(MapSpan.FromCenterAndRadius(position, Distance.FromMiles(0.3)), false);
        }

        private async void OnSearchButtonPressed(object sender, EventArgs e)
        {
            // A blank search does nothing: no geocoding, no alert, and the pin stays where it is.
            if (string.IsNullOrWhiteSpace(AddressSearchBar.Text))
            {
                return;
            }

            // The text is trimmed before geocoding, and only the first match is used. Any other
            // matches are dropped.
            var found = (await new Geocoder().GetPositionsForAddressAsync(AddressSearchBar.Text.Trim())).ToList();
            if (found.Count == 0)
            {
                await DisplayAlert(TranslationHelper.Translate("generic_unable_to_find_the_address"), string.Empty,
                    CommonHelper.ToInvarianTitleCase(TranslationHelper.Translate("generic_ok")));
                return;
            }

            PlacePin(found[0]);
        }

        private void OnConfirmClicked(object sender, EventArgs e)
        {
            CommonHelper.ManageDoubleClick(async () =>
            {
                // The address goes first: the form takes the position as placing that address.
                if (!string.IsNullOrWhiteSpace(AddressSearchBar.Text))
                {
                    // A blank search bar leaves the view model's previous address in place rather
                    // than clearing it.
                    viewModel.LocationAddress = new Models.Api.LocationsModels.Address { fullAddress = AddressSearchBar.Text.Trim() };
                }

                // The saved position is the last pinned one, even if the search text was edited
                // afterwards without searching again.
                viewModel.LocationPosition = new GeoPosition(position.Latitude, position.Longitude);

                viewModel.SetMapSource(position.Latitude, position.Longitude);
                await App.NavigationService.GoBack(1, true);
            });
        }

        private void OnBackButtonPressed(object sender, EventArgs e)
        {
            CommonHelper.ManageDoubleClick(async () => await App.NavigationService.GoBack(1, true));
        }

        protected override bool OnBackButtonPressed()
        {
            OnBackButtonPressed(null, null);
            return true;
        }
    }
}
