/*
 * Drives a set-point editor for an equipment setting. LoadSection reads a SectionItem whose
 * Data.Values hold the current value at index 0, the maximum at 1 and the minimum at 2, with "-"
 * meaning absent. A non-null UpdateInfo marks a pending change, which disables editing and shows
 * the pending value. IsValidValue checks a candidate against the parsed limits. SendUserValue PUTs
 * {"newValue": x} to a URL derived from the section's action URL and reports whether the API
 * returned no error. Labels carry the temperature unit text from settings.
 */
using Newtonsoft.Json;
using Telneria.Helpers;
using Telneria.Interfaces;
using Telneria.Models.Api.EquipmentModels.EquipmentSections;
using Telneria.Services.Data.RestApi;
using Telneria.Services.Data.RestApi.network;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Threading.Tasks;

namespace Telneria.ViewModels.EquipmentPageVM.Widgets.EquipmentSettingsSection
{
    public class EquipmentSetPointViewModel : StatedUiElement
    {
        private bool _shouldShowActualValueLabel;
        public bool Modifying
        {
            get => _modifying;
            set => SetValue(ref _modifying, value);
        }

        public bool Editable
        {
            get => _editable;
            set => SetValue(ref _editable, value);
        }

        public bool ShouldShowActualValueLabel
        {
            get => _shouldShowActualValueLabel;
            set => SetValue(ref _shouldShowActualValueLabel, value);
        }

        bool _modifying;
        bool _editable;
        string _userValue;
        public string UserValue
        {
            get => _userValue;
            set => SetValue(ref _userValue, value);
        }

        string _minLabelText;
        public string MinLabelText
        {
            get => _minLabelText;
            set => SetValue(ref _minLabelText, value);
        }

        string _maxLabelText;
        public string MaxLabelText
        {
            get => _maxLabelText;
            set => SetValue(ref _maxLabelText, value);
        }

        string _actualUmLabel;
        public string ActualUmLabel
        {
            get => _actualUmLabel;
            set => SetValue(ref _actualUmLabel, value);
        }

        string _changingLabelText;
        public string ChangingLabelText
        {
            get => _changingLabelText;
            set => SetValue(ref _changingLabelText, value);
        }

        string _actionUrl;
        string _actualValueLabel;

        public string ActualValueLabel
        {
            get => _actualValueLabel;
            set => SetValue(ref _actualValueLabel, value);
        }

        double? _minVal;
        double? _maxVal;

        public EquipmentSetPointViewModel()
        {
            ActualUmLabel = AppSettingsHelper.TemperatureUnitOfMeasureText;
        }

        public void LoadSection(SectionItem section)
        {
            // Once an action URL is stored, a reload with no pending update is ignored while not
            // modifying, so a refresh does not overwrite the user's edit in UserValue. The first
            // load, a load carrying UpdateInfo, and the first load after a pending change all
            // still apply.
            if (Modifying == false && section.UpdateInfo == null && _actionUrl != null)
            {
                return;
            }

            _actionUrl = section.Action?.Url;
            Modifying = section.UpdateInfo != null;
            // Editing needs a REST API destination, an editable text or number at index 0, and no
            // pending update.
            Editable = section.Action?.Destination == SectionItemAction.RequestDestination.RESTAPI && (section.Data.Values[0].Type == DataType.EDITABLE_TEXT || section.Data.Values[0].Type == DataType.EDITABLE_NUMBER) && section.UpdateInfo == null;
            // The read-only value label shows while a change is pending or when the value is not
            // editable.
            ShouldShowActualValueLabel = Modifying || !Editable;

            // The raw strings are kept so the labels show "-" as received.
            var minValue = section.Data.Values[2].Value.Value;
            var maxValue = section.Data.Values[1].Value.Value;

            // Limits are parsed with the invariant culture, so "4.5" is read the same on every
            // device whatever its decimal separator.
            _minVal = minValue != "-" ? double.Parse(minValue, CultureInfo.InvariantCulture) : (double?)null;
            _maxVal = maxValue != "-" ? double.Parse(maxValue, CultureInfo.InvariantCulture) : (double?)null;

            UserValue = section.Data.Values[0].Value.Value;
            // This is overwritten below when a change is pending.
            ActualValueLabel = UserValue + AppSettingsHelper.TemperatureUnitOfMeasureText;
            MinLabelText = string.Format(TranslationHelper.Translate("parametrized_min"), minValue) + AppSettingsHelper.TemperatureUnitOfMeasureText;
            MaxLabelText = string.Format(TranslationHelper.Translate("parametrized_max"), maxValue) + AppSettingsHelper.TemperatureUnitOfMeasureText;

            if (Modifying)
            {
                // While modifying, the label text comes from UpdateInfo.Values[6] and the actual
                // value from UpdateInfo.Values[3], which gets no unit appended.
                ChangingLabelText = string.Format(TranslationHelper.Translate("set_point_changing_since"), section.UpdateInfo.Values[6]);
                ActualValueLabel = section.UpdateInfo.Values[3];
            }
        }

        public async Task<bool> SendUserValue()
        {
            // Without a value or an action URL, no request is made.
            if (UserValue == "-" || _actionUrl == null)
                return false;

            var url = UriGenerator.GetSetPointPutCompleteUrl(_actionUrl);
            // UserValue is parsed with the invariant culture; for example, "4.5" becomes
            // {"newValue":4.5}. Text that is not a number throws FormatException.
            Dictionary<string, double> jsonDictionary = new Dictionary<string, double>()
            {
                { "newValue", Double.Parse(UserValue, CultureInfo.InvariantCulture) }
            };

            string serializeObject = JsonConvert.SerializeObject(jsonDictionary);
            ApiResponse<object> result =
                await ApiRepository.GenericPut<object>(url, new StringContent(serializeObject));
            return result.Error == null;
        }

        /// <summary>
        /// The bounds are inclusive: with min 2 and max 8, a value of 8 passes and 8.1 fails.
        /// </summary>
        public bool IsValidValue(double value)
        {
            // With no limits any value passes; with only one limit, only the present side is
            // checked.
            return (_minVal == null || _minVal <= value) && (_maxVal == null || _maxVal >= value);
        }
    }
}
