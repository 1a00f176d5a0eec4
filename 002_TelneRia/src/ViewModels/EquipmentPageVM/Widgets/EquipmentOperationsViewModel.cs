/*
 * Builds the menu of equipment operations the current user may run and carries out deletion and
 * device disassociation. Each translated label is added or left out from the equipment's telemetry
 * device, its installation, the user's permissions and the logged company's type, always in the
 * same order. The page communicator supplies the equipment and device at construction and receives
 * a reload request once disassociation finishes. Both procedures call the REST repository, and
 * disassociation drives a status text and activity indicator while its request runs.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Telneria.Helpers;
using Telneria.Interfaces;
using Telneria.Models.Api.DeviceModels;
using Telneria.Models.Api.EquipmentModels;
using Telneria.Services.Data.RestApi;
using Telneria.Services.Data.RestApi.network;
using Telneria.Services.Permissions;

namespace Telneria.ViewModels.EquipmentPageVM.Widgets {
public class EquipmentOperationsViewModel : StatedUiElement {
    private readonly IEquipmentTabPageCommunicator _page;

    public readonly string AlarmsConfiguration = TranslationHelper.Translate("generic_alarm_configuration");
    public readonly string DeleteEquipment = TranslationHelper.Translate("generic_delete_equipment");
    public readonly string DeviceConfiguration = TranslationHelper.Translate("generic_device_configuration");
    public readonly string DeviceDisassociation = TranslationHelper.Translate("generic_disassociate");
    public readonly string MoveEquipment = TranslationHelper.Translate("generic_movement");
    public readonly string MultipleHaccpConfigurations = TranslationHelper.Translate("haccp_configuration_title");
    public readonly string ProbesCalibration = TranslationHelper.Translate("probes_calibration_title");

    private string _uninstallingDeviceText = string.Empty;

    private bool _isActivityIndicatorRun;

    public EquipmentOperationsViewModel(IEquipmentTabPageCommunicator page) {
        _page = page;
        Equipment = _page.GetEquipment();
        TelemetryDevice = _page.GetTelemetryDevice();

        Options = new List<string>();

        // Calibration needs a device whose core reports calibration support, and it is always
        // first when present.
        if (TelemetryDevice != null && TelemetryDevice.Core.SupportingCalibration)
            Options.Add(ProbesCalibration);
            
        if (Equipment.telemetryDeviceInstallation != null) {
            if (PermissionsService.Equipment.HasPermissionToViewHaccp || PermissionsService.Equipment.HasPermissionToEditHaccp) {
                // A null TelemetryDevice makes this comparison false, so HACCP configuration also
                // needs a configurable device model besides an installation and view or edit
                // permission.
                if (TelemetryDevice?.Core.model.configurable == true) {
                    Options.Add(MultipleHaccpConfigurations);
                }
            }
        }
        
        // Alarm and device configuration share these three conditions, so they appear together or
        // not at all.
        if (PermissionsService.Devices.HasPermissionForAssociation && Equipment.telemetryDeviceInstallation != null && Equipment.telemetryDeviceInstallation.device.model.configurable) {
            Options.Add(AlarmsConfiguration);
            Options.Add(DeviceConfiguration);
        }

        // Move permission alone is not enough: users of customer-oriented companies never get this
        // option.
        if (PermissionsService.Equipment.HasPermissionToMove && !Authenticator.Get().LoggedUser.company.IsCustomerOriented()) {
            Options.Add(MoveEquipment);
        }

        // Disassociation uses the same association permission as the configuration entries but
        // does not require a configurable model.
        if (PermissionsService.Devices.HasPermissionForAssociation && Equipment.telemetryDeviceInstallation != null) {
            Options.Add(DeviceDisassociation);
        }

        if (PermissionsService.Equipment.HasPermissionToDelete) {
            Options.Add(DeleteEquipment);
        }
    }

    public Equipment Equipment { get; }

    public TelemetryDevice TelemetryDevice { get; }

    /// <summary>
    /// Filled only in the constructor, so its order is the order of the checks above.
    /// </summary>
    public List<string> Options { get; }
        
    public string UninstallingDeviceText {
        get => _uninstallingDeviceText;
        set => SetValue(ref _uninstallingDeviceText, value);
    }

    public bool IsActivityIndicatorRun {
        get => _isActivityIndicatorRun;
        set => SetValue(ref _isActivityIndicatorRun, value);
    }

    /// <summary>
    /// Returns true only when the API response carries no error.
    /// </summary>
    public async Task<bool> DeleteProcedure() {
        var response = await ApiRepository.DeleteEquipment(Equipment.core.guid);
        return response.Error == null;
    }

    /// <summary>
    /// async void, so callers cannot await it. On failure the indicator keeps running and the
    /// uninstalling text stays, but the two-second wait, popup closing and page reload still
    /// happen.
    /// </summary>
    public async void DisassociateProcedure() {
        UninstallingDeviceText = string.Format(TranslationHelper.Translate("uninstalling_device_text"), Equipment.telemetryDeviceInstallation.device.code, Equipment.core.name);
        IsActivityIndicatorRun = true;

        var response = await ApiRepository.UninstallDevice(Equipment.telemetryDeviceInstallation.device.guid, Equipment.telemetryDeviceInstallation.guid);

        if (response.Error == null) {
            UninstallingDeviceText = string.Format(TranslationHelper.Translate("device_successfully_uninstalled"));
            IsActivityIndicatorRun = false;
        }

        // Leaves the final text on screen for two seconds before the popup closes.
        await Task.Delay(2000);

        await App.NavigationService.PopPopup(true);

        _page.ReloadPage();
    }
}
}
