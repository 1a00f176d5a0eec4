/*
 * Loads one reading or flowmeter test from the server, choosing the call by IsFlowmeter, and turns
 * the answer into two display lists: text lines for the diagnostics and one product tile per
 * measured component. Data feeds the computed Date and ResultColor, so its setter re-raises them.
 * FetchData replaces Readings and Products whole and raises their changes itself.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Telneria.Interfaces;
using Telneria.Models.Api.DeviceModels;
using Telneria.Services.Data.RestApi;
using Xamarin.Forms;

namespace Telneria.ViewModels.EquipmentPageVM.DeviceTests
{
    /// <summary>
    /// The detail of a reading (or flowmeter) test of a device: its result, the readings it took
    /// and the dispensers it measured.
    /// </summary>
    public class DeviceTestReadingViewModel : StatedUiElement
    {
        public DeviceTestReadingViewModel(DeviceTest test, TelemetryDeviceCore telemetryDeviceCore, bool isFlowmeter)
        {
            Test = test;
            TelemetryDeviceCore = telemetryDeviceCore;
            IsFlowmeter = isFlowmeter;
        }

        public DeviceTest Test { get; }

        public TelemetryDeviceCore TelemetryDeviceCore { get; }

        public bool IsFlowmeter { get; }

        public string DeviceName => TelemetryDeviceCore?.code;

        private ConsumptionReadingTest _data;
        public ConsumptionReadingTest Data
        {
            get => _data;
            set
            {
                SetValue(ref _data, value);
                OnPropertyChanged(nameof(ResultColor));
                OnPropertyChanged(nameof(Date));
            }
        }

        public string Date => Data?.ExecutionDateFormatted ?? Test?.executionDateFormatted;

        public Color ResultColor => Data?.Passed == true ? Color.FromHex("#4CAF50") : Color.FromHex("#E53935");

        /// <summary>The readings of the test, "name: value unit".</summary>
        public List<string> Readings { get; private set; } = new List<string>();

        /// <summary>One tile per dispenser the test measured.</summary>
        public List<ProductWidgetData> Products { get; private set; } = new List<ProductWidgetData>();

        /// <summary>Loads the test; false when the call fails.</summary>
        public async Task<bool> FetchData()
        {
            // Both calls take the test's guid and only the endpoint differs, so the rest of the
            // method serves both kinds of test.
            var result = IsFlowmeter
                ? await ApiRepository.GetFlowmeterTest(Test.guid)
                : await ApiRepository.GetReadingTest(Test.guid);
            if (result.Error != null || result.Response == null)
            {
                return false;
            }

            Data = result.Response;
            // Readings come from the server's detail when present, else from the diagnostics the
            // list entry already carried, else there are none.
            var diagnostics = Data.Diagnostics ?? Test.diagnostics?.ToList() ?? new List<Diagnostics>();
            // Trim drops the trailing space when a reading has no unit: name Temp, value 4 and no
            // unit give "Temp: 4".
            Readings = diagnostics.Where(d => d != null).Select(d => $"{d.name}: {d.value} {d.unitOfMeasure}".Trim()).ToList();
            // ComponentIndex is made 1-based for display, so component 0 shows as 1. Every tile
            // gets the same IsWater, the opposite of the test's UseSyrup flag.
            Products = (Data.ComponentConsumptions ?? new List<ComponentConsumption>())
                .Select(c => new ProductWidgetData
                {
                    Index = c.ComponentIndex + 1,
                    ProductImageHref = c.ComponentLogo?.Href,
                    UnitOfMeasurement = "",
                    IsWater = !Data.UseSyrup
                })
                .ToList();
            // The list setters are private and raise nothing, so the view learns of the new lists
            // only through these two calls.
            OnPropertyChanged(nameof(Readings));
            OnPropertyChanged(nameof(Products));
            return true;
        }
    }
}
