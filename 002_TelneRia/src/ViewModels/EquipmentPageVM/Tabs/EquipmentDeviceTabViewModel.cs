/*
 * Holds the view model for the equipment's device tab. LoadData builds a new
 * TelemetryDeviceViewModel from the telemetry device and the equipment guid, replacing any earlier
 * one, and stores it through the base class's SetValue.
 */
using Telneria.Interfaces;
using Telneria.Models.Api.DeviceModels;
using Telneria.Models.Api.EquipmentModels;

namespace Telneria.ViewModels.EquipmentPageVM.Tabs
{
    public class EquipmentDeviceTabViewModel : StatedUiElement
    {
        private TelemetryDeviceViewModel _telemetryDeviceViewModel;

        public TelemetryDeviceViewModel TelemetryDeviceViewModel
        {
            get => _telemetryDeviceViewModel;
            set => SetValue(ref _telemetryDeviceViewModel, value);
        }

        public void LoadData(TelemetryDeviceCore telemetryDevice, string equipmentGuid, Equipment equipment)
        {
            this.TelemetryDeviceViewModel = new TelemetryDeviceViewModel(telemetryDevice, equipmentGuid);
        }
    }
}
