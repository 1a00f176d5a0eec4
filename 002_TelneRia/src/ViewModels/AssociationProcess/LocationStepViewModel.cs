/*
 * Drives the location choice step for any process that implements IProcess. The list, search and
 * creation of locations build on LocationViewModel. The chosen LocationCore is handed over through
 * SetResult, which calls Process.Next with TAG. Picking a location whose data owner differs from
 * the device's asks for confirmation first, except in the location movement process.
 * IsAllRefreshing and IsNewItemListAdd are raised around each hand-off and stay on for one second
 * after Next returns. SearchLocation waits two seconds and drops the request if lastRequestId has
 * moved on, so only the latest search reloads the list.
 */
using Telneria.Helpers;
using Telneria.Interfaces;
using Telneria.Models.Api;
using Telneria.Models.Api.DeviceModels;
using Telneria.Models.Api.EquipmentModels;
using Telneria.Models.Api.LocationsModels;
using Telneria.Pages.AssociationProcess.LocationStep;
using Telneria.Services.Data.RestApi;
using Telneria.Services.Data.RestApi.network;
using Telneria.Services.Permissions;
using Syncfusion.XForms.Cards;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Telneria.ViewModels.AssociationProcess
{
    /// <summary>
    /// Through IResultHandler, another page such as CreateLocationStepPage, which receives this
    /// instance in AddLocation, can deliver a location via SetResult, and the process can read it
    /// back via GetResult.
    /// </summary>
    public class LocationStepViewModel : LocationViewModel, IResultHandler<LocationCore>
    {
        public LocationStepPage LocationStepPage { get; set; }
        public LocationCore Location { get; set; }
        public TelemetryDeviceCore Device { get; set; }
        public IProcess Process { get; set; }
        /// <summary>
        /// IsClickEnabled is a plain property without change notification. It only guards
        /// OnItemSelected against a second pick while one is being handled.
        /// </summary>
        public bool IsClickEnabled { get; set; } = true;

        private bool _isAllRefreshing;
        public bool IsAllRefreshing
        {
            get => _isAllRefreshing;
            set => SetValue(ref _isAllRefreshing, value);
        }

        private bool _isNewItemListAdd;
        public bool IsNewItemListAdd
        {
            get => _isNewItemListAdd;
            set => SetValue(ref _isNewItemListAdd, value);
        }

        public bool CanCreateLocation => PermissionsService.Locations.HasPermissionToCreateLocation;

        public static string TAG = "LocationStepViewModel";

        /// <summary>
        /// Outside the location movement process a device must be supplied, because OnItemSelected
        /// reads its data owner.
        /// </summary>
        public LocationStepViewModel(IProcess process,
            TelemetryDeviceCore telemetryDeviceCore = null,
            List<LocationCore> locationsToHide = null) : base()
        {
            Process = process;
            LocationsToHide = locationsToHide;
            Device = telemetryDeviceCore;
        }

        public LocationCore GetResult() => Location;

        public async Task SetResult(LocationCore result)
        {
            this.IsAllRefreshing = true;
            this.IsNewItemListAdd = true;
            this.Location = result;
            await this.Process.Next(TAG);
            // The flags stay raised for one second after Next returns, then are cleared.
            await Task.Delay(1000);
            this.IsNewItemListAdd = false;
            this.IsAllRefreshing = false;
        }

        /// <summary>
        /// Removes the picked entry from the list and puts the previous choice back at the top. On
        /// the first pick Location is null, so the entry is only removed. The insert must come
        /// before SetResult, which overwrites Location with the new choice.
        /// </summary>
        private async Task UpdateCurrentLocation(Location result)
        {
            LocationList.Remove(result);
            if (Location != null)
            {
                LocationList.Insert(0, new Location(Location));
            }

            if (this.LocationStepPage != null)
                this.LocationStepPage.SetCurrentLocation(result.core);

            await this.SetResult(result.core);
        }

        public async Task SearchLocation(string text, int requestId)
        {
            // The list is cleared and the spinner shown at once, before the two-second wait.
            LocationList.Clear();
            IsRefreshing = true;
            await Task.Run(async () =>
            {
                // You can change this delay to reduce or increase network requests.
                await Task.Delay(2000);
                // Suppose two calls arrive within two seconds with ids 1 and 2, and lastRequestId
                // is 2 when they wake. Then call 1 returns here and only call 2 sends a request.
                if (requestId != lastRequestId)
                    return;

                // _locFilter is a shared field, filled here on a background thread and then read
                // by ReloadList.
                _locFilter.genericName = text;
                _locFilter.hideUnregistered = true;
                _locFilter.MasterOwnerGuid = Authenticator.Get().LoggedUser.company.ParentGuid;
                // Results are sorted nearest first only when the app has a current position.
                if (GeolocationHelper.CurrentLocation != null)
                {
                    Sort sort = new Models.Api.Sort();
                    _locFilter.sort = sort.ByNearestAsc(GeoPosition.FromLocation(GeolocationHelper.MyPosition));
                }

                // Owner filters are set only for customer-oriented users and are null otherwise.
                // The device owner comes from the device chosen in the parent process's device
                // step. If Process matches neither type, the owner fields keep their earlier
                // values.
                if (Process is AssociationProcessViewModel.AssociationProcessSC4Direct processSc4)
                {
                    _locFilter.LoggedUserOwnerGuid = Authenticator.Get().LoggedUser.isCustomerOriented ? Authenticator.Get().LoggedUser.company.guid : null;
                    _locFilter.DeviceOwnerGuid = Authenticator.Get().LoggedUser.isCustomerOriented ? processSc4.Parent.DeviceStepViewModel.GetResult().Core.dataOwnerGuid : null;
                }

                if (Process is AssociationProcessViewModel.BaseProcess process)
                {
                    _locFilter.LoggedUserOwnerGuid = Authenticator.Get().LoggedUser.isCustomerOriented ? Authenticator.Get().LoggedUser.company.guid : null;
                    _locFilter.DeviceOwnerGuid = Authenticator.Get().LoggedUser.isCustomerOriented ? process.Parent.DeviceStepViewModel.GetResult().Core.dataOwnerGuid : null;
                }

                // ReloadList touches bound collections, so it runs on the main thread with the
                // same requestId.
                await Xamarin.Forms.Device.InvokeOnMainThreadAsync(() => this.ReloadList(requestId));
            });
        }

        public void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Besides CommonHelper.ManageDoubleClick, IsClickEnabled blocks a new selection until
            // the current one has finished.
            CommonHelper.ManageDoubleClick(async () =>
            {
                if (e.SelectedItem == null || !this.IsClickEnabled)
                {
                    return;
                }

                this.IsAllRefreshing = true;
                this.IsNewItemListAdd = true;
                this.IsClickEnabled = false;
                Location selectedLocation = (Location)e.SelectedItem;

                // Suppose the device belongs to the logged user's company and the location to
                // another company. The user is then warned that the location will be assigned,
                // with the location name and device owner filled in. Otherwise the equipment
                // warning names the location's owner.
                if (!(this.Process is Telneria.ViewModels.LocationMovementProcess.MovementProcessViewModel)
                    && !this.Device.dataOwnerGuid.Equals(selectedLocation.core.dataOwnerGuid))
                {
                    string message;

                    if (this.Device.dataOwnerGuid.Equals(Authenticator.Get().LoggedUser.company.guid))
                    {
                        message = string.Format("association_process_location_assign_to_warning".Translate(), selectedLocation.core.BaseDisplayName, this.Device.dataOwnerName);
                    }
                    else
                    {
                        message = string.Format("association_process_equipment_assign_to_warning".Translate(), selectedLocation.core.dataOwnerName);
                    }

                    bool response = await App.NavigationService.GetCurrentPage().DisplayAlert(
                        "generic_warning".Translate(),
                        message,
                        "generic_yes".Translate().ToInvarianTitleCase(),
                        "generic_no".Translate().ToInvarianTitleCase());

                    // Answering no leaves the list and Location unchanged, but the flags below are
                    // still reset.
                    if (response)
                    {
                        await this.UpdateCurrentLocation(selectedLocation);
                    }
                }
                else
                {
                    await this.UpdateCurrentLocation(selectedLocation);
                }
                // Clicks are re-enabled before the one-second delay; only the busy flags wait for
                // it.
                this.IsClickEnabled = true;
                await Task.Delay(1000);
                this.IsNewItemListAdd = false;
                this.IsAllRefreshing = false;
            });
        }

        public async Task AddLocation()
        {
            await App.NavigationService.NavigateAsync(new CreateLocationStepPage(this), true);
        }

        /// <summary>
        /// Puts a location at the top of the list and clears any error, without handing it to the
        /// process.
        /// </summary>
        public void AddLocation(Location loc)
        {
            this.Error = null;
            this.LocationList.Insert(0, loc);
            this.IsNewItemListAdd = true;
        }
    }
}
