/*
 * Builds the final summary of the association. It shows the device code, location name and
 * address, a static map, the optional new owner's email and the device's plan. These values are
 * read from the results of other steps on Process, so those steps must hold results before
 * construction; the constructor already reads the location's coordinates. SaveProcess either
 * advances directly or first transfers the location to the new owner.
 */
using Telneria.Helpers;
using Telneria.Models.Api.LocationsModels;
using Telneria.Models.Api.Subscriptions;
using Telneria.Services.Data.RestApi;
using Telneria.Services.Data.RestApi.network;
using Telneria.ViewModels.EquipmentPageVM;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Telneria.ViewModels.AssociationProcess
{
    public class RecapViewModel : BaseViewModel
    {
        public static string TAG { get; } = "RecapViewModel";

        public AssociationProcessViewModel Process { get; set; }
        private Plan _activePlan;
        private bool _hasSubscriptions;
        public bool HasSubscriptions { get => _hasSubscriptions; set { _hasSubscriptions = value; OnPropertyChanged(nameof(HasSubscriptions)); } }
        public string Error { get => this.error; set { this.SetValue(ref this.error, value); this.OnPropertyChanged("HasError"); } }
        public bool HasError => !string.IsNullOrEmpty(this.error);
        public bool IsRefreshing { get => this.refreshing; set => this.SetValue(ref this.refreshing, value); }
        bool hasError;
        public bool refreshing;
        public string error = String.Empty;
        public Command OnSaveCommand { get; set; }

        private string mapSource;
        public string MapSource { get => mapSource; set { mapSource = value; OnPropertyChanged(nameof(MapSource)); } }
        /// <summary>
        /// Null when the process has no change-owner step.
        /// </summary>
        public string OwnerEmail { get => this.Process.ChangeOwnerViewModel?.GetResult(); }
        public bool CanShowChangeOwner => this.Process.ChangeOwnerViewModel != null;
        public string DeviceName => this.Process.DeviceStepViewModel.GetResult().Core.code;
        public string LocationName => this.Process.LocationStepViewModel.GetResult().BaseDisplayName;
        public string LocationAddress => this.Process.LocationStepViewModel.GetResult().address.fullAddress;

        public Plan ActivePlan
        {
            get { return _activePlan; }
            set
            {
                _activePlan = value;
                OnPropertyChanged(nameof(ActivePlan));
            }
        }

        public async Task RetrieveSubscription(string deviceGuid)
        {
            var response = await ApiRepository.GetDevicePlans(deviceGuid);

            // A plan is shown only when there is no error, the response says it has a plan and the
            // plan is present. Otherwise HasSubscriptions turns false, while ActivePlan keeps any
            // earlier value.
            if (response.Error==null && response.Response.HasPlan && response.Response.plan != null)
            {
                this.ActivePlan = response.Response.plan;
                this.HasSubscriptions = true;
                return;
            }

            this.HasSubscriptions = false;
        }

        public RecapViewModel(AssociationProcessViewModel process)
        {
            this.Process = process;
            this.SetMapSource(this.Process.LocationStepViewModel.GetResult().geoPosition.latitude, this.Process.LocationStepViewModel.GetResult().geoPosition.longitude);
            this.OnSaveCommand = new Command(this.SaveProcess);
        }

        public async void SaveProcess()
        {
            // No transfer is made when no owner email was given or when it equals the logged
            // user's email; string Equals here is case-sensitive. Next is not awaited, so this
            // method returns at once.
            if (this.OwnerEmail == null || Authenticator.Get().LoggedUser.email.Equals(this.OwnerEmail))
            {
                this.Process.Next(RecapViewModel.TAG);
                return;
            }

            this.IsRefreshing = true;
            this.Error = null;
            // The location, identified by its guid, is transferred to the owner named by email,
            // with "EMAIL" as the kind of identifier.
            var result = await this.Process.ChangeOwnerViewModel.ChangeOwner(new LocationsTransfer(this.OwnerEmail, "EMAIL", this.Process.LocationStepViewModel.GetResult().guid));

            if (result.Error == null)
            {
                this.Process.Next(RecapViewModel.TAG);
            }
            else
            {
                // On failure the process does not advance and the user stays on the recap.
                this.Error = "generic_error".Translate();
            }

            this.IsRefreshing = false;
        }

        public void SetMapSource(double lat, double lon)
        {
            // The URL template from GeolocationHelper gets latitude and longitude twice, then the
            // map key, as format arguments 0 to 4.
            this.MapSource =
                string.Format(
                    GeolocationHelper.GMapsUrl.SQUARE_WITH_MARKER,
                    lat, lon, lat, lon, GeolocationHelper.GMapsUrl.GOOGLE_STATIC_MAPS_KEY);
        }
    }
}
