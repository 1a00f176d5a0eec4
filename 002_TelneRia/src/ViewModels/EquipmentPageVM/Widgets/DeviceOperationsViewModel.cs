/*
 * Builds the device operation labels shown for one equipment and sizes the list to fit them. The
 * list holds at most one entry, the translated device-tests label, added only when the equipment
 * has a telemetry device whose core supports tests.
 */
using System.Collections.ObjectModel;
using Telneria.Helpers;
using Telneria.Interfaces;
using Telneria.Models.Api.EquipmentModels;

namespace Telneria.ViewModels.EquipmentPageVM.Widgets {
public class DeviceOperationsViewModel : StatedUiElement {
    public readonly string DeviceTests = TranslationHelper.Translate("device_tests");
        
    private ObservableCollection<string> _options;
    private double _listHeight;
    private IEquipmentTabPageCommunicator Page { get;}
    public Equipment Equipment { get; set; }

    public ObservableCollection<string> Options {
        get => _options;
        set => SetValue(ref _options, value);
    }

    public double ListHeight {
        get => _listHeight;
        set => SetValue(ref _listHeight, value);
    }
    public double RowHeight => 50;

    public DeviceOperationsViewModel(Equipment equipment, IEquipmentTabPageCommunicator page) {
        Equipment = equipment;
        Page = page;

        _options = new ObservableCollection<string>();
        if (equipment.HasTelemetryDevice() && equipment.GetTelemetryDeviceCore().SupportingTests)
            _options.Add(DeviceTests);

        // ListHeight is computed once here from the option count, so items added later do not
        // resize it: zero options give 0, one option gives 1 × 50 = 50.
        ListHeight = Options.Count * RowHeight;
    }
}
}
