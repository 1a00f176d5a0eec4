/*
 * Lists equipment within MAX_DISTANCE_KM of the phone's current position, nearest first, in pages
 * of PAGE_SIZE, for an association discovery screen. Each result becomes an equipment row, or a
 * device row when it is a dummy model carrying a telemetry installation. Picking a device row
 * hands the device to DiscoveryPageViewModel.ProceedWithIntallation, and picking an equipment row
 * opens its equipment page. Every load and search carries an id from getRequestId, and a response
 * whose id is no longer the newest is dropped.
 */
using Telneria.Helpers;
using Telneria.Models;
using Telneria.Models.Api;
using Telneria.Models.Api.EquipmentModels;
using Telneria.Models.Api.LocationsModels;
using Telneria.Pages.Equipment;
using Telneria.Services.Data.RestApi;
using Telneria.Services.Data.RestApi.network;
using Telneria.ViewModels.AssociationProcess;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using static Telneria.Models.Api.LocationsModels.LocationCategory;
using Map = Telneria.Models.Api.EquipmentModels.EquipmentFilter.Map;
using Equipment = Telneria.Models.Api.EquipmentModels.Equipment;
using TelemetryDevice = Telneria.Models.Api.DeviceModels.TelemetryDevice;
using TelemetryDeviceInstallation = Telneria.Models.Api.DeviceModels.TelemetryDeviceInstallation;

namespace Telneria.ViewModels
{
    public class NearbyEquipmentViewModel : BaseViewModel
    {
        /// <summary>
        /// One list row. This code sets exactly one of isDevice and isEquipment, and fills
        /// categoryAndDisplayName only for equipment rows.
        /// </summary>
        public class TelemetryDeviceAndEquipments
        {
            public TelemetryDevice Device { get; set; }
            public Equipment Equipment { get; set; }
            public string categoryAndDisplayName { get; set; }
            public bool isDevice { get; set; }
            public bool isEquipment { get; set; }

        }

        private static readonly int PAGE_SIZE = 50;
        private static readonly int MAX_DISTANCE_KM = 2;

        /// <summary>
        /// False while a selection is handled, so more taps are ignored until the awaited
        /// installation or navigation finishes.
        /// </summary>
        private bool IsClickEnabled { get; set; } = true;
        public DeviceStepViewModel processViewModel { get; set; }
        public DiscoveryPageViewModel processDiscoveryViewModel { get; set; }


        private bool _isRefreshing;

        private int lastRequestId = 0;
        private bool _canLoadMoreEquipment = true;
        private string _error = String.Empty;

        /// <summary>
        /// One filter reused for every page; the search key set by SearchEquipment stays on it for
        /// later pages and reloads.
        /// </summary>
        private readonly Map filterEquipment = new Map();

        public NearbyEquipmentViewModel(DiscoveryPageViewModel processDiscoveryViewModel)
        {
            this.processDiscoveryViewModel = processDiscoveryViewModel;
            EquipmentsAndDevicesList = new ObservableCollection<TelemetryDeviceAndEquipments>();
        }

        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set { SetValue(ref _isRefreshing, value); }
        }

        public bool CanLoadMoreEquipment
        {
            get { return _canLoadMoreEquipment; }
            set { SetValue(ref _canLoadMoreEquipment, value); }
        }

        /// <summary>
        /// Null and empty both count as no error, which lets ClearErrors use null.
        /// </summary>
        public bool HasError => !String.IsNullOrEmpty(_error);

        public string Error
        {
            get { return _error; }
            set { SetValue(ref _error, value); OnPropertyChanged("HasError"); }
        }

        public ObservableCollection<TelemetryDeviceAndEquipments> EquipmentsAndDevicesList { get; set; }

        public void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {

            CommonHelper.ManageDoubleClick(async () =>
            {

                if (e.SelectedItem == null || IsClickEnabled == false) return;
                IsClickEnabled = false;
                var selectedDeviceAndEquipment = (TelemetryDeviceAndEquipments)e.SelectedItem;

                if (selectedDeviceAndEquipment.isDevice)
                {
                    await processDiscoveryViewModel.ProceedWithIntallation(selectedDeviceAndEquipment.Device);
                    IsClickEnabled = true;
                }
                else
                {
                    await App.NavigationService.NavigateAsync(new EquipmentTabbedPage(selectedDeviceAndEquipment.Equipment.core.guid), animated: false);
                    IsClickEnabled = true;
                }
                
            });
  
        }

        /// <summary>
        /// Starts over at offset 0 with an empty list and requests the first page without awaiting.
        /// </summary>
        public void ReloadList(int requestId)
        {
            filterEquipment.offset = 0;
            EquipmentsAndDevicesList.Clear();
            NextListPageDeviceOrEquipments(requestId);
        }

        /// <summary>
        /// An async void wrapper, so the appearing handler and ReloadList can start a page without
        /// awaiting. IsRefreshing is set before the request, so further scroll events are ignored
        /// until the page ends.
        /// </summary>
        public async void NextListPageDeviceOrEquipments(int requestId)
        {
            IsRefreshing = true;
            await NextListPageEquipments(requestId);
        }

        /// <summary>
        /// Each page recomputes radius, position and the nearest-first sort from
        /// GeolocationHelper.MyPosition, so every page uses the position at the moment it is
        /// requested.
        /// </summary>
        public async Task NextListPageEquipments(int requestId)
        {
            this.ClearErrors();

            filterEquipment.limit = PAGE_SIZE;
            // Offset is reset to 0 by ReloadList and advances after each loaded page.
            filterEquipment.exactMatch = false;
            filterEquipment.target = "ANY";

            filterEquipment.radius = MAX_DISTANCE_KM;
            filterEquipment.latitude = GeolocationHelper.MyPosition.Latitude;
            filterEquipment.longitude = GeolocationHelper.MyPosition.Longitude;

            filterEquipment.sort = new Sort().ByNearestAsc(GeoPosition.FromLocation(GeolocationHelper.MyPosition));
            var response = await ApiRepository.GetEquipment(filterEquipment);

            // a newer list request has superseded this one
            if (requestId != lastRequestId) return;

            if (response.Response != null)
            {

                foreach (var equipment in response.Response.list)
                {
                    // A result becomes an equipment row unless its model is dummy and it has a
                    // telemetry installation. Only that case becomes a device row, built from the
                    // installation's device, a one-item installation list and the location of the
                    // installation's plant.
                    if (!equipment.core.model.dummy || equipment.telemetryDeviceInstallation == null)
                    {

                        EquipmentsAndDevicesList.Add(new TelemetryDeviceAndEquipments()
                        {
                            Equipment = equipment,
                            isDevice = false,
                            isEquipment = true,
                            categoryAndDisplayName = equipment.core.model.category.ToUpperInvariant() + " " + equipment.core.DisplayName.ToUpperInvariant()
                        });

                        ClearErrors();

                    }
                    else if (equipment.telemetryDeviceInstallation != null)
                    {

                            var telemetryDevice = new TelemetryDevice(equipment.telemetryDeviceInstallation.device, new List<TelemetryDeviceInstallation>() { equipment.telemetryDeviceInstallation }, equipment.equipmentInstallation.plant.location);



                            EquipmentsAndDevicesList.Add(new TelemetryDeviceAndEquipments()
                            {
                                Device = telemetryDevice,
                                isDevice = true,
                                isEquipment = false,

                            });


                    }

                }

                // The offset grows only after a successful page; on failure it stays the same, so
                // the next try asks for the same page.
                CanLoadMoreEquipment = response.Response.links.next != null;
              
                SetNoResultFound();
                filterEquipment.offset += PAGE_SIZE;
                IsRefreshing = false;
            }
            else
            {
                IsRefreshing = false;
                OnListError(response.Error);
            }
        }

        /// <summary>
        /// The empty message is shown only after the last page has loaded and the list is still
        /// empty.
        /// </summary>
        private void SetNoResultFound()
        {
            if (!CanLoadMoreEquipment && EquipmentsAndDevicesList.Count == 0)
            {
                Error = TranslationHelper.Translate("generic_no_equipment");
            }
        }

        private void OnListError(ApiError apiError)
        {
            Error = TranslationHelper.Translate("generic_error");
        }

        private void ClearErrors()
        {
            Error = null;
        }

        /// <summary>
        /// Requests the next page when the last row becomes visible, unless a load is running or
        /// nothing is left. The new id drops any older load still in flight.
        /// </summary>
        public void OnListDeviceOrEquipmentsAppearing(object sender, ItemVisibilityEventArgs e)
        {
            if (IsRefreshing || !CanLoadMoreEquipment) return;

            var pl = e.Item as TelemetryDeviceAndEquipments;
            int itemIndex = this.EquipmentsAndDevicesList.IndexOf(pl);
            if (EquipmentsAndDevicesList.Count - 1 == itemIndex)
            {
                NextListPageDeviceOrEquipments(getRequestId()); //NO AWAIT HERE because if we wait loading is not smoothly.
            }
        }
        public int getRequestId()
        {
            lastRequestId++;
            return lastRequestId;
        }
        /// <summary>
        /// Debounces search input: the caller passes a fresh id and the wait runs on a background
        /// task. After 2000 ms the search goes ahead only if no newer id was taken meanwhile, so
        /// with ids 5 and then 6 within two seconds only the search with id 6 is applied.
        /// </summary>
        public void SearchEquipment(string text, int requestId)
        {
            // Set at once so scroll paging pauses during the wait; a search dropped by a newer id
            // leaves the flag to that newer request.
            IsRefreshing = true;
            Task.Run(async () =>
            {
                await Task.Delay(2000);
                if (requestId != lastRequestId) return;

                filterEquipment.key = text;
                // The list is cleared and filled on the UI thread.
                Device.BeginInvokeOnMainThread(() => ReloadList(requestId));
            });
        }
    }
}
