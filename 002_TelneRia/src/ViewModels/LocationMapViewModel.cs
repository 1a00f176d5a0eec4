/*
 * Loads the locations around the current device position for a map and sorts them into lists.
 * FetchLocations empties the five get-only lists, queries the API with a filter centred on
 * GeolocationHelper.MyPosition, and stores the server's total in LocationsNumber. It then files
 * each returned location as near or far and into at most one of the alarm or device lists. The
 * lists are filled in place and raise no notifications, so callers read them after the returned
 * task completes. OnLocationDeleted deletes a location and navigates back on success.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Telneria.Helpers;
using Telneria.Models.Api.LocationsModels;
using Telneria.Services.Data.RestApi;
using Telneria.Services.Data.RestApi.network;
using Telneria.Services.Notifications;
using Telneria.Services.Permissions;
using Rg.Plugins.Popup.Services;
using Telneria.Models.Api;

namespace Telneria.ViewModels
{
    public class LocationMapViewModel : BaseViewModel
    {
        /// <summary>
        /// Backing field for LocationsNumber, whose setter raises change notification.
        /// </summary>
        private int _locationsNumber;

        public LocationMapViewModel(){
            NearLocations = new List<Location>();
            FarLocations = new List<Location>();
            WithAlarms = new List<Location>();
            WithoutTDevice = new List<Location>();
            WithTDevice = new List<Location>();
            // Used both as the query radius and, halved, as the near/far threshold.
            Radius = 5;
            // Read once at construction, so a permission change afterwards is not seen by this
            // instance.
            HasPermissionForAlarms = PermissionsService.Alarms.HasPermissionForAccessEquipmentListAlarms;
        }

        public List<Location> WithoutTDevice { get; }
        public List<Location> WithTDevice { get; }
        public List<Location> WithAlarms { get; }
        public List<Location> NearLocations { get; }
        public List<Location> FarLocations { get; }
        public int NearLocationsNumber => NearLocations.Count;
        public int FarLocationsNumber => FarLocations.Count;
        public int LocationsNumber
        {
            [return: NotNull] get => _locationsNumber;
            private set
            {
                _locationsNumber = value;
                OnPropertyChanged(nameof(LocationsNumber));
            }
        }

        public int Radius { get; set; }
        public bool HasPermissionForAlarms { get; }

        public async Task<bool> FetchLocations(bool locationToggled, bool alarmToggled, Action<ApiError> onErrorCallback)
        {
            // Cleared before the request, so after an error return the lists are empty rather than
            // holding the previous results.
            WithAlarms.Clear();
            WithTDevice.Clear();
            WithoutTDevice.Clear();
            NearLocations.Clear();
            FarLocations.Clear();

            // The position is captured once so the query and every distance check use the same
            // point.
            double latitude = GeolocationHelper.MyPosition.Latitude;
            double longitude = GeolocationHelper.MyPosition.Longitude;
            // Asks for locations with at least one piece of equipment and an active contract, at
            // most 500, sorted nearest first.
            var locationFilter = new LocationFilter.Map
            {
                radius = Radius,
                withEquipment = ">0",
                longitude = longitude,
                latitude = latitude,
                limit = 500,
                withActiveContract = true,
                sort = new Models.Api.Sort().ByNearestAsc(GeoPosition.FromLocation(GeolocationHelper.MyPosition))
            };

            var resp = await ApiRepository.GetLocations(null, locationFilter);
            if (resp.Error != null)
            {
                return false;
            }

            List<Location> entities = resp.Response.list;
            // The total comes from the server and can exceed the number of returned entities when
            // more than 500 match.
            LocationsNumber = resp.Response.total;

            foreach (Location item in entities)
            {
                // With Radius 5 the threshold is 2.5: a location at distance 2.4 is near, one at
                // exactly 2.5 is far because the comparison is strict.
                if (GeolocationHelper.HaversineDistance(
                    new Xamarin.Essentials.Location(latitude, longitude),
                    new Xamarin.Essentials.Location(item.core.geoPosition.latitude, item.core.geoPosition.longitude), false) < Radius/2.0)
                {
                    NearLocations.Add(item);
                }
                else
                {
                    FarLocations.Add(item);
                }

                // An alarmed location goes only into WithAlarms, and only when alarms are
                // permitted and toggled on; otherwise it falls through to the device split, which
                // needs locationToggled. With both toggles off, only the near and far lists are
                // filled.
                if (item.HasAlarms && HasPermissionForAlarms  & alarmToggled)
                {
                    if(alarmToggled){
                        WithAlarms.Add(item);
                    }
                }
                else if (locationToggled && item.statistics.equipmentWithDevice > 0)
                {
                    WithTDevice.Add(item);
                }
                else if (locationToggled && item.statistics.equipmentWithDevice == 0)
                {
                    // Locations whose device count is negative match neither branch and appear
                    // only in the near or far list.
                    WithoutTDevice.Add(item);
                }
            }

            return true;
        }

        /// <summary>
        /// As async void it cannot be awaited by the caller. On a failed deletion nothing happens
        /// and the page stays open.
        /// </summary>
        public async void OnLocationDeleted(Location location)
        {
            var response = await ApiRepository.DeleteLocation(location.core.guid);

            if (response.Error is null)
            {
                await App.NavigationService.GoBack();
            }
        }


    }
}
