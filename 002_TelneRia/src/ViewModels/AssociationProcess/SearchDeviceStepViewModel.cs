/*
 * Backs the device list of the device step: picking a row passes that TelemetryDevice to the
 * owning DeviceStepViewModel through SetResult.
 */
using Telneria.Helpers;
using Telneria.Models.Api;
using Telneria.Models.Api.DeviceModels;
using Telneria.Models.Api.LocationsModels;
using System;
using Xamarin.Forms;

namespace Telneria.ViewModels.AssociationProcess
{
    public class SearchDeviceStepViewModel : DeviceViewModel
    {
        public DeviceStepViewModel processViewModel { get; set; }


        public bool _isClickEnabled = true;
        public bool IsClickEnabled
        {
            get => _isClickEnabled;
            set => SetValue(ref _isClickEnabled, value);
        }

        public SearchDeviceStepViewModel(DeviceStepViewModel processViewModel)
        {
            this.processViewModel = processViewModel;
        }

        public void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            CommonHelper.ManageDoubleClick(async () =>
            {
                // A null selection, as raised when the list is deselected, is ignored.
                if (e.SelectedItem == null || !IsClickEnabled)
                {
                    return;
                }

                // Clicks stay disabled while SetResult runs and are enabled again once it returns.
                this.IsClickEnabled = false;

                TelemetryDevice selectedDevice = (TelemetryDevice)e.SelectedItem;
                await this.processViewModel.SetResult(selectedDevice);

                this.IsClickEnabled = true;
            });
        }
    }
}
