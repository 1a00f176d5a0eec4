using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Telneria.Helpers;
using Telneria.Interfaces;
using Telneria.Models.Api;
using Telneria.Models.Api.EquipmentModels;
using Telneria.Models.Api.Haccp;
using Telneria.Services.Data.RestApi;

namespace Telneria.ViewModels.EquipmentPageVM.Haccp
{
    /// <summary>
    /// The HACCP thresholds of one probe (diagnostic type) of an equipment: its content type, the
    /// storage limits in the user's temperature unit and the defrost diagnostic that excuses the
    /// warm periods. Base of the association's HACCP step.
    /// </summary>
    public class HaccpConfigurationViewModel : StatedUiElement
    {
        public HaccpConfigurationViewModel(Equipment equipment, DiagnosticType diagnosticType)
        {
            Equipment = equipment;
            DiagnosticType = diagnosticType;
            UnitOfMeasure = AppSettingsHelper.TemperatureUnitOfMeasureText;
        }

        public Equipment Equipment { get; }

        public DiagnosticType DiagnosticType { get; }

        #region Bindable properties

        private List<EquipmentContentType> _contentTypes;
        /// <summary>The content types of the equipment model, with their default limits in Celsius.</summary>
        public List<EquipmentContentType> ContentTypes
        {
            get => _contentTypes;
            set => SetValue(ref _contentTypes, value);
        }

        private int _selectedContentTypeIndex = -1;
        public int SelectedContentTypeIndex
        {
            get => _selectedContentTypeIndex;
            set
            {
                if (SetValue(ref _selectedContentTypeIndex, value))
                {
                    OnPropertyChanged(nameof(ContentTypesSelectedIndex));
                    OnPropertyChanged(nameof(SelectedContentType));
                }
            }
        }

        /// <summary>The same index under the name the association step binds.</summary>
        public int ContentTypesSelectedIndex
        {
            get => SelectedContentTypeIndex;
            set => SelectedContentTypeIndex = value;
        }

        /// <summary>The content type at SelectedContentTypeIndex, or null when none is selected.</summary>
        public EquipmentContentType SelectedContentType =>
            ContentTypes != null && SelectedContentTypeIndex >= 0 && SelectedContentTypeIndex < ContentTypes.Count
                ? ContentTypes[SelectedContentTypeIndex]
                : null;

        private double _minTemp;
        /// <summary>Lower storage limit in the user's unit.</summary>
        public double MinTemp
        {
            get => _minTemp;
            set => SetValue(ref _minTemp, value);
        }

        private double _maxTemp;
        /// <summary>Upper storage limit in the user's unit.</summary>
        public double MaxTemp
        {
            get => _maxTemp;
            set => SetValue(ref _maxTemp, value);
        }

        private string _unitOfMeasure;
        public string UnitOfMeasure
        {
            get => _unitOfMeasure;
            set => SetValue(ref _unitOfMeasure, value);
        }

        private bool _boundsWarn;
        /// <summary>True while the limits are empty or the maximum is below the minimum.</summary>
        public bool BoundsWarn
        {
            get => _boundsWarn;
            set => SetValue(ref _boundsWarn, value);
        }

        /// <summary>The defrost diagnostics of the equipment the user may choose from.</summary>
        public ObservableCollection<DefrostPickerData> DefrostPickerValues { get; } = new ObservableCollection<DefrostPickerData>();

        private int _defrostPickerIndex = -1;
        public int DefrostPickerIndex
        {
            get => _defrostPickerIndex;
            set => SetValue(ref _defrostPickerIndex, value);
        }

        private bool _defrostVisible;
        /// <summary>The defrost picker shows only when there is more than one choice.</summary>
        public bool DefrostVisible
        {
            get => _defrostVisible;
            set => SetValue(ref _defrostVisible, value);
        }

        #endregion

        /// <summary>
        /// Loads the content types of the equipment model; onError runs when the call fails.
        /// </summary>
        public async Task FetchContentType(Callback onError)
        {
            var modelGuid = Equipment?.core?.model?.guid;
            if (modelGuid == null)
            {
                ContentTypes = new List<EquipmentContentType>();
                onError?.Invoke();
                return;
            }

            var result = await ApiRepository.GetEquipmentContentType(modelGuid);
            if (result.Error != null || result.Response == null)
            {
                ContentTypes = new List<EquipmentContentType>();
                onError?.Invoke();
                return;
            }

            ContentTypes = result.Response.list ?? new List<EquipmentContentType>();
            OnPropertyChanged(nameof(SelectedContentType));
        }

        /// <summary>
        /// Puts the default limits of the content type at index into MinTemp and MaxTemp, in the
        /// user's unit, rounded to 2 decimals.
        /// </summary>
        public void FillContentTypeLimits(int index)
        {
            if (ContentTypes == null || index < 0 || index >= ContentTypes.Count)
            {
                return;
            }

            var contentType = ContentTypes[index];
            MinTemp = Math.Round(AppSettingsHelper.GetTemperatureValueFromCelsius(contentType.minTemperature), 2);
            MaxTemp = Math.Round(AppSettingsHelper.GetTemperatureValueFromCelsius(contentType.maxTemperature), 2);
            BoundsWarn = MaxTemp < MinTemp;
        }

        /// <summary>
        /// The defrost diagnostics of the equipment (the diagnostic types tree under the defrost
        /// type, only those of the user's devices); null when the call fails.
        /// </summary>
        public async Task<List<DefrostPickerData>> FetchDefrostData()
        {
            var result = await ApiRepository.GetDiagnosticTypesTree(DiagnosticType.DEFROST);
            if (result.Error != null || result.Response == null)
            {
                return null;
            }

            return (result.Response.list ?? new List<DiagnosticType>())
                .Where(dt => dt != null && dt.guid != null)
                .Select(dt => new DefrostPickerData(dt))
                .ToList();
        }

        /// <summary>The defrost diagnostic chosen in the picker, or null when there is none.</summary>
        public DiagnosticType GetSelectedDefrostDiagnosticType()
        {
            if (DefrostPickerIndex < 0 || DefrostPickerIndex >= DefrostPickerValues.Count)
            {
                return null;
            }

            return DefrostPickerValues[DefrostPickerIndex].DiagnosticType;
        }

        /// <summary>
        /// Stores the configuration of the probe (limits in Celsius); onSuccess or onError runs
        /// when the server has answered.
        /// </summary>
        public async void SendConfiguration(double minCelsius, double maxCelsius, EquipmentContentType contentType,
            Callback onSuccess, Callback onError, string defrostGuid)
        {
            if (contentType == null || Equipment?.core?.guid == null || DiagnosticType?.guid == null)
            {
                onError?.Invoke();
                return;
            }

            var setup = new HaccpSetup(DateTime.Now.ToSendIso8601Zoned(), defrostGuid, DiagnosticType.guid,
                maxCelsius, minCelsius, contentType.guid);
            var result = await ApiRepository.PutSingleHaccpConfiguration(Equipment.core.guid, DiagnosticType.guid, setup);
            if (result.Error != null)
            {
                onError?.Invoke();
            }
            else
            {
                onSuccess?.Invoke();
            }
        }

        /// <summary>One choice of the defrost picker.</summary>
        public class DefrostPickerData
        {
            public DefrostPickerData(DiagnosticType diagnosticType)
            {
                DiagnosticType = diagnosticType;
            }

            public DiagnosticType DiagnosticType { get; }

            public string StringValue => DiagnosticType?.name;

            public override string ToString() => StringValue;
        }
    }
}
