/*
 * Feeds a single scrolling list that shows telemetry devices first and then equipment, both
 * fetched page by page from the REST API with a page size of 50. ReloadList resets both filters
 * and starts the chain. NextListPageDeviceOrEquipments then loads device pages until the device
 * source reports no next link, after which it loads equipment pages sorted by distance from the
 * current position. Every load carries a request id, and its results are discarded when
 * getRequestId has since issued a newer one, so a new search or reload supersedes older in-flight
 * calls. Selecting a row either starts device installation or opens the equipment page.
 */
using Bluetooth.service;
using Telneria.Models.Api;
using Telneria.Models.Api.DeviceModels;
using Telneria.Models.Api.EquipmentModels;
using Telneria.Models.Api.Filters;
using Telneria.Pages.Equipment;
using Telneria.Services.Data.RestApi;
using Telneria.Services.Data.RestApi.network;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using static Telneria.ViewModels.AllEquipmentViewModel;
using static Telneria.Models.Api.EquipmentModels.EquipmentFilter;
using static Telneria.Models.Api.GeoPosition;
using Telneria.Helpers;

namespace Telneria.ViewModels
{
    public class AllEquipmentViewModel : BaseViewModel
    {
        private bool _isRefreshing = false;
        /// <summary>
        /// A second guard beside the double-click helper; it stays false while the navigation or
        /// installation started by a selection is running.
        /// </summary>
        private bool IsClickEnabled { get; set; } = true;
        private static readonly int PAGE_SIZE = 50;
        /// <summary>
        /// Last id handed out by getRequestId; an async load whose id differs from this value after
        /// its await drops its results.
        /// </summary>
        private int lastRequestId = 0;
        private bool _canLoadMoreDevice = true;
        private bool _canLoadMoreEquipment = true;
        private string _error = string.Empty;
        private readonly DevicesFilter filterDevice = new DevicesFilter();
        private readonly Map filterEquipment = new Map();
        public DiscoveryPageViewModel processDiscoveryViewModel { get; set; }

        public AllEquipmentViewModel(DiscoveryPageViewModel processDiscoveryViewModel)
        {
            // The device query carries installed = false for the life of this view model, and
            // searches and reloads never change it.
            filterDevice.installed = false;
            this.processDiscoveryViewModel = processDiscoveryViewModel;
            EquipmentsAndDevicesList = new ObservableCollection<TelemetryDeviceAndEquipments>();
        }

        public bool IsRefreshing
        {
            get => _isRefreshing;
            set => base.SetValue(ref _isRefreshing, value, nameof(IsRefreshing));
        }

        public bool CanLoadMoreEquipment
        {
            get => _canLoadMoreEquipment;
            set => base.SetValue(ref _canLoadMoreEquipment, value, nameof(CanLoadMoreEquipment));
        }

        public bool CanLoadMoreDevice
        {
            get => _canLoadMoreDevice;
            set => base.SetValue(ref _canLoadMoreDevice, value, nameof(CanLoadMoreDevice));
        }

        public bool HasError => !string.IsNullOrEmpty(_error);

        public string Error
        {
            get => _error;
            set
            {
                base.SetValue(ref _error, value, nameof(Error));
                OnPropertyChanged("HasError");
            }
        }

        public ObservableCollection<TelemetryDeviceAndEquipments> EquipmentsAndDevicesList { get; set; }

        public int getRequestId()
        {
            lastRequestId += 1;
            return lastRequestId;
        }

        public void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            CommonHelper.ManageDoubleClick(async () =>
            {
                if (e.SelectedItem != null && IsClickEnabled == true)
                {
                    IsClickEnabled = false;
                    var item = (TelemetryDeviceAndEquipments)e.SelectedItem;

                    if (item.isDevice == true)
                    {
                        await processDiscoveryViewModel.ProceedWithIntallation(item.Device);
                        IsClickEnabled = true;                        
                    }

                    else
                    {
                        await App.NavigationService.NavigateAsync(new EquipmentTabbedPage(item.Equipment.core.guid), false);
                        IsClickEnabled = true;
                    }
                }
            });
        }
        /// <summary>
        /// Restarts paging at offset 0 for both sources, using a non-exact match on the ANY target.
        /// It writes the backing fields for the flags and the error directly, so bound views are
        /// not notified of those resets until the loads set the properties.
        /// </summary>
        public void ReloadList(int requestId)
        {
            this._canLoadMoreEquipment = true;
            this._canLoadMoreDevice = true;
            this._error = string.Empty;
            filterDevice.limit = PAGE_SIZE;
            filterDevice.offset = 0 ;
            filterEquipment.limit = PAGE_SIZE;
            filterEquipment.offset = 0;
            filterEquipment.exactMatch = false;
            filterEquipment.target = "ANY";
            EquipmentsAndDevicesList.Clear();
            NextListPageDeviceOrEquipments(requestId);
        }
        /// <summary>
        /// Chooses the source for the next page: devices while CanLoadMoreDevice is true, otherwise
        /// equipment. Because it is async void, callers cannot await it.
        /// </summary>
        public async void NextListPageDeviceOrEquipments(int requestId)
        {
            this.IsRefreshing = true;
            if(CanLoadMoreDevice)
            {
                 await NextListPageDevices(requestId);
            }
            else
            {
                await NextListPageEquipments(requestId);
            }
        }
        public async Task NextListPageDevices(int requestId)
        {
            this.ClearErrors();
            this.IsRefreshing = true;
            var response = await ApiRepository.GetDevices(this.filterDevice);
            // A newer request id means a reload or search started in the meantime; returning here
            // keeps this stale page out of the list.
            if (requestId != lastRequestId)
            {
                // Cancel await
                return;
            }
            if (response.Response != null)
            {
                foreach (TelemetryDevice device in response.Response.list)
                {
                    EquipmentsAndDevicesList.Add(new TelemetryDeviceAndEquipments { Device=device, isDevice = true, isEquipment = false });
                    this.ClearErrors();
                }
                // A next link signals more device pages, and the offset advances by one page size,
                // for example from 0 to 50.
                this.CanLoadMoreDevice = response.Response.links.next != null;
                this.filterDevice.offset += PAGE_SIZE;
                // When devices are exhausted and this page is short, the first equipment page
                // loads at once so the list keeps filling. A final page reporting a count of 12
                // chains on, while one with no next link but a count of 50 stops and leaves
                // equipment to the next scroll-triggered load.
                if (!this.CanLoadMoreDevice && response.Response.count < PAGE_SIZE)
                {
                   await this.NextListPageEquipments(requestId);
                   return;
                }
                this.IsRefreshing = false;
                this.SetNoResultFound();
            }
            else
            {
                this.IsRefreshing = false;
                this.OnListError(response.Error);
            }
        }
        public async Task NextListPageEquipments(int requestId)
        {
            this.ClearErrors();
            this.IsRefreshing = true;
            // Equipment is sorted nearest first from the current geolocation, and the sort is
            // recomputed on each page request.
            this.filterEquipment.sort = this.filterEquipment.sort = new Sort().ByNearestAsc(FromLocation(GeolocationHelper.MyPosition));
            var response = await ApiRepository.GetEquipment(this.filterEquipment);
            if (requestId != lastRequestId)
            {
                // Cancel await
                return;
            }
            if (response.Response != null)
            {
                foreach (Models.Api.EquipmentModels.Equipment equip in response.Response.list)
                {
                    // Equipment becomes an equipment row unless its model is dummy and it has a
                    // telemetry installation. Such dummy equipment is shown as a device row
                    // instead, built from that installation's device and the plant location, so
                    // selecting it goes to the installation flow.
                    if (!equip.core.model.dummy || equip.telemetryDeviceInstallation == null)
                    {
                        EquipmentsAndDevicesList.Add(new TelemetryDeviceAndEquipments { Equipment = equip, isDevice = false, isEquipment = true, categoryAndDisplayName = equip.core.model.category.ToUpperInvariant() + " " + equip.core.DisplayName.ToUpperInvariant()});
                        this.ClearErrors();
                    }

                    else
                    {
                        var device = new TelemetryDevice(equip.telemetryDeviceInstallation.device, new List<TelemetryDeviceInstallation> { equip.telemetryDeviceInstallation }, equip.equipmentInstallation.plant.location);
                        EquipmentsAndDevicesList.Add(new TelemetryDeviceAndEquipments { Device = device, isDevice = true, isEquipment = false });
                        this.ClearErrors();
                    }
                }
                // No next link ends equipment paging, which also stops the scroll handler from
                // requesting more.
                this.CanLoadMoreEquipment = response.Response.links.next != null;
                this.SetNoResultFound();
                this.filterEquipment.offset += PAGE_SIZE;
                this.IsRefreshing = false;
            }
            else
            {
                this.IsRefreshing = false;
                this.OnListError(response.Error);
            }
        }
        /// <summary>
        /// Sets the no-equipment message only when both sources are exhausted and nothing was
        /// added; a non-empty list never gets it.
        /// </summary>
        private void SetNoResultFound()
        {
            if (!CanLoadMoreDevice && !CanLoadMoreEquipment && EquipmentsAndDevicesList.Count == 0)
            {
                Error = TranslationHelper.Translate("generic_no_equipment");
            }
        }
        /// <summary>
        /// Shows one generic translated message; the details in apiError are not used.
        /// </summary>
        private void OnListError(ApiError apiError)
        {
            Error = TranslationHelper.Translate("generic_error");
        }
        private void ClearErrors()
        {
            Error = null;
        }
        /// <summary>
        /// Loads the next page with a fresh request id when the last row becomes visible. It does
        /// nothing while a load is running or once equipment paging has ended.
        /// </summary>
        public void OnListDeviceOrEquipmentsAppearing(object sender, ItemVisibilityEventArgs e)
        {
            if (IsRefreshing || !CanLoadMoreEquipment)
            {
                return;
            }
            var item = e.Item as TelemetryDeviceAndEquipments;
            var index = EquipmentsAndDevicesList.IndexOf(item);
            if (EquipmentsAndDevicesList.Count - 1 == index)
            {
                NextListPageDeviceOrEquipments(getRequestId());
            }
        }
        /// <summary>
        /// Debounces searching. The caller passes an id from getRequestId, the list empties, and
        /// after two seconds the search proceeds only if no newer id was issued. Typing "a" then
        /// "ab" quickly issues ids 5 and 6: id 5 returns, and id 6 applies "ab" as the device code
        /// and equipment key, then reloads.
        /// </summary>
        public async void SearchDevice(string text, int requestId)
        {
            EquipmentsAndDevicesList.Clear();
            IsRefreshing = true;
            await Task.Delay(2000);
            if (requestId != lastRequestId)
            {
                return;
            }
            this.ClearErrors();
            filterDevice.code = text;
            filterEquipment.key = text;
            this.ReloadList(requestId);
        }
        /// <summary>
        /// Row wrapper for the mixed list. Device rows set Device and isDevice; equipment rows set
        /// Equipment, isEquipment and the upper-cased category plus display name.
        /// </summary>
        public class TelemetryDeviceAndEquipments
        {
            public TelemetryDevice Device { get; set; }

            public Equipment Equipment { get; set; }

            public string categoryAndDisplayName { get; set; }

            public bool isDevice { get; set; }

            public bool isEquipment { get; set; }
        }
    }
}
