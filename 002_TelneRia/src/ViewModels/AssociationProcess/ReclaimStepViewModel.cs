/*
 * Backs the form for reclaiming a device by code and PIN. It checks both inputs locally, sends a
 * DeviceReclaim request, and on success passes the returned device to the owning
 * DeviceStepViewModel. Failures become one translated message in Error. SetChallenge fills both
 * fields from code.
 */
using Telneria.Helpers;
using Telneria.Models.Api;
using Telneria.Services.Data.RestApi;
using Telneria.Services.Data.RestApi.network;
using System;
using Xamarin.Forms;

namespace Telneria.ViewModels.AssociationProcess
{
    public class ReclaimStepViewModel : BaseViewModel
    {

        public DeviceStepViewModel DeviceViewModel { get; set; }

        private string _deviceCode;
        private string _devicePin;
        public Command OnReclaimDeviceCommand { get; set; }
        public bool hasError, refreshing;
        public string error = String.Empty;

        /// <summary>
        /// HasError is computed from error, so the setter raises its change too.
        /// </summary>
        public string Error { get => this.error; set { this.SetValue(ref this.error, value); this.OnPropertyChanged("HasError"); } }

        public bool HasError => !string.IsNullOrEmpty(this.error);

        public bool IsRefreshing { get => this.refreshing; set => this.SetValue(ref this.refreshing, value); }

        public string DeviceCode
        {
            get => this._deviceCode;
            set
            {
                this._deviceCode = value;
                this.OnPropertyChanged("DeviceCode");
            }
        }

        public string DevicePin
        {
            get => this._devicePin;
            set
            {
                this._devicePin = value;
                this.OnPropertyChanged("DevicePin");
            }
        }

        public ReclaimStepViewModel(DeviceStepViewModel viewModel)
        {
            this.DeviceViewModel = viewModel;
            this.OnReclaimDeviceCommand = new Command(this.Reclaim);
        }

        internal void SetChallenge(string code, string pin)
        {
            this.DeviceCode = code;
            this.DevicePin = pin;
        }

        public async void Reclaim()
        {
            // Clearing first means a stale message does not stay once validation passes.
            this.Error = null;
            if (this.HasErrors()) return;

            this.IsRefreshing = true;
            // The PIN goes first and the code second in the DeviceReclaim constructor.
            var result = await ApiRepository.ReclaimDevice(new DeviceReclaim(this.DevicePin, this.DeviceCode));

            if (result.Response != null)
            {
                // Outside RECLAIM mode the current page is popped before the result is handed on;
                // in RECLAIM mode it stays.
                if (!this.DeviceViewModel.Process.mode.Equals(AssociationProcessViewModel.Mode.RECLAIM))
                {
                    App.NavigationService.GoBack();
                }

                this.DeviceViewModel.SetResult(result.Response);
            }
            else
            {
                this.ParseReclaimError(result.Error);
            }

            this.IsRefreshing = false;
        }

        /// <summary>
        /// Checks run in order and the first match sets the message; an error that matches none
        /// gets the generic text.
        /// </summary>
        public void ParseReclaimError(ApiError error)
        {
            if (error.isDeviceNotReclaimableError())
            {
                this.Error = "device_not_reclaimable_error".Translate();
                return;
            }
            else if (error.isAccessRestricted())
            {
                this.Error = "generic_device_not_found".Translate();
                return;
            }
            else if (error.isForbidden())
            {
                this.Error = "generic_invalid_device_challenge".Translate();
                return;
            }
            this.Error = "generic_error".Translate();
        }

        private bool HasErrors()
        {
            bool hasErrors = false;

            // The PIN is checked before the code and only one message is set. With an empty PIN
            // and an invalid code, only the PIN error is shown.
            if (string.IsNullOrEmpty(this.DevicePin) ||
                !CommonHelper.BisValidPinUnlock(this.DevicePin))
            {
                this.Error = "direct_registration_form_pin_error".Translate();
                hasErrors = true;
            }
            else if (string.IsNullOrEmpty(this.DeviceCode) ||
                !CommonHelper.BisValidSerialNumber(this.DeviceCode))
            {
                this.Error = "generic_invalid_code".Translate();
                hasErrors = true;
            }

            return hasErrors;
        }
    }
}
