using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Telneria.Helpers;
using Telneria.Interfaces;
using Telneria.Models.Api.DeviceModels;
using Telneria.Services.Data.RestApi;
using Xamarin.Forms;

namespace Telneria.ViewModels.EquipmentPageVM.DeviceTests
{
    /// <summary>
    /// The detail of an installation test of a device: its result, the flowmeters it found
    /// active, and its certification, which a passed test can be given.
    /// </summary>
    public class DeviceTestInstallationViewModel : StatedUiElement
    {
        public DeviceTestInstallationViewModel(DeviceTest test, TelemetryDeviceCore telemetryDeviceCore)
        {
            Test = test;
            TelemetryDeviceCore = telemetryDeviceCore;
        }

        public DeviceTest Test { get; }

        public TelemetryDeviceCore TelemetryDeviceCore { get; }

        public string DeviceName => TelemetryDeviceCore?.model?.name != null
            ? $"{TelemetryDeviceCore.model.name} {TelemetryDeviceCore.code}"
            : TelemetryDeviceCore?.code;

        public string DeviceImage => TelemetryDeviceCore?.model?.logo;

        public string Date => Data?.ExecutionDateFormatted ?? Test?.executionDateFormatted;

        private DeviceInstallationTestModel _data;
        /// <summary>The test as the server details it.</summary>
        public DeviceInstallationTestModel Data
        {
            get => _data;
            set
            {
                SetValue(ref _data, value);
                OnPropertyChanged(nameof(Date));
                OnPropertyChanged(nameof(ResultColor));
            }
        }

        private TestCertification _certification;
        public TestCertification Certification
        {
            get => _certification;
            set
            {
                SetValue(ref _certification, value);
                OnPropertyChanged(nameof(CertificationDate));
            }
        }

        public string CertificationDate => Certification?.FormattedCertificationTime ?? Data?.CertificationDate;

        public Color ResultColor => Data?.Passed == true ? Color.FromHex("#4CAF50") : Color.FromHex("#E53935");

        /// <summary>One dot per flowmeter of the test: green when it was found working.</summary>
        public List<FMDotData> FmDots { get; private set; } = new List<FMDotData>();

        /// <summary>Loads the test and, when certified, its certification; false when a call fails.</summary>
        public async Task<bool> FetchData()
        {
            var result = await ApiRepository.GetInstallationTest(Test.guid);
            if (result.Error != null || result.Response == null)
            {
                return false;
            }

            Data = result.Response;
            FmDots = (Data.ActiveFlowmeters ?? new List<bool>())
                .Select((active, i) => new FMDotData
                {
                    Index = i + 1,
                    DotColor = active ? Color.FromHex("#4CAF50") : Color.FromHex("#E53935"),
                    DateCreated = Data.ExecutionDateFormatted
                })
                .ToList();

            if (Data.Certified)
            {
                var certification = await ApiRepository.GetTestCertification(Test.guid);
                if (certification.Error != null)
                {
                    return false;
                }
                Certification = certification.Response;
            }
            return true;
        }

        /// <summary>Certifies the (passed) test in the name of the user; false when refused.</summary>
        public async Task<bool> RequestCertification()
        {
            if (Data == null || !Data.Passed)
            {
                return false;
            }

            var result = await ApiRepository.CertifyInstallationTest(Test.guid);
            if (result.Error != null)
            {
                return false;
            }
            Certification = result.Response;
            return true;
        }
    }

    /// <summary>One dot of the flowmeters strip: its number and colour.</summary>
    public class FMDotData
    {
        public int Index { get; set; }

        public Color DotColor { get; set; }

        public string DateCreated { get; set; }
    }

    /// <summary>What a product tile of a reading test shows: the dispenser's product and quantities.</summary>
    public class ProductWidgetData
    {
        public int Index { get; set; }

        public string ProductImageHref { get; set; }

        public string ProductImageBackground { get; set; }

        public double? Quantity { get; set; }

        public double? QuantityOfSyrup { get; set; }

        public string UnitOfMeasurement { get; set; }

        public bool IsWater { get; set; }
    }
}
