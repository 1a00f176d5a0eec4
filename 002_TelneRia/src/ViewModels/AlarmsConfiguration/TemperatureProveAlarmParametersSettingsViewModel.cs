/*
 * Edits a temperature probe alarm: low and high temperature limits, how long each limit must be
 * crossed, and a startup delay before monitoring begins. Values come in from backbone
 * configuration parameters through ParseParam or from a Bluetooth device through
 * OnBluetoothPropertiesLoaded. Both paths write the same private fields and raise change
 * notifications by hand. The bound properties convert temperatures between each parameter's stored
 * unit and the app's chosen unit, while the fields keep the stored unit. Changes go out either as
 * a JSON patch from GetPatch or as a Bluetooth property map from FormatBleProperties, both built
 * from the raw fields, and validate checks limit order and backbone ranges.
 */
using System.Collections.Generic;
using Bluetooth.dataModel;
using Bluetooth.utils;
using Telneria.Converters;
using Telneria.Helpers;
using Telneria.Models;
using Telneria.Models.Api;
using Telneria.Models.Api.Configuration;

namespace Telneria.ViewModels.AlarmsConfiguration
{
    /// <summary>
    /// Relies on the base class for parameter lookup, default and deactivation values, the Active
    /// flag and the Error text; this class maps the probe's parameter meanings onto its own fields.
    /// </summary>
    public class TemperatureProveAlarmParametersSettingsViewModel : AlarmParametersSettingsViewModel
    {
        #region Private Vars

        /// <summary>
        /// _minTemp and _maxTemp hold temperatures in the unit GetParamUnitOfMeasure reports for
        /// their parameter, not in the app's unit; only the MinTemp and MaxTemp properties convert
        /// them.
        /// </summary>
        private double? _minTemp;
        /// <summary>
        /// Monitoring times and the startup delay are stored and sent exactly as read, with no unit
        /// conversion.
        /// </summary>
        private double? _minTempMonitoringTime;
        private double? _maxTemp;
        private double? _maxTempMonitoringTime;
        private double? _startupTime;
        /// <summary>
        /// Snapshot of the startup delay as last loaded. ParseParam and OnBluetoothPropertiesLoaded
        /// set it, but the StartupTime setter does not, so IsReallyActive reflects the loaded state
        /// rather than unsaved edits.
        /// </summary>
        private double? _currentStartupTime;

        #endregion

        #region Constructor

        public TemperatureProveAlarmParametersSettingsViewModel(AlarmConfig alarmConfig) : base(alarmConfig)
        {
        }

        #endregion

        #region Parser

        /// <summary>
        /// Called with a backbone parameter; meanings not listed are ignored. readValue writes the
        /// field through out, bypassing the property setters, so each case raises its own
        /// notification, and MinActive, MaxActive and RaiseConditions are not notified here.
        /// </summary>
        protected override void ParseParam(ConfigurationBackboneAlarmParam param)
        {
            switch (param.meaning)
            {
                case "HIGH_TEMP_LIMIT":
                    readValue(param, out _maxTemp);
                    OnPropertyChanged(nameof(MaxTemp));
                    break;
                case "LOW_TEMP_LIMIT":
                    readValue(param, out _minTemp);
                    OnPropertyChanged(nameof(MinTemp));
                    break;
                case "HIGH_TEMP_MONITORING_DELTA_TIME":
                    readValue(param, out _maxTempMonitoringTime);
                    OnPropertyChanged(nameof(MaxTempMonitoringTime));
                    break;
                case "LOW_TEMP_MONITORING_DELTA_TIME":
                    readValue(param, out _minTempMonitoringTime);
                    OnPropertyChanged(nameof(MinTempMonitoringTime));
                    break;
                case "TIME_TO_WAIT_BEFORE_START_MONITORING":
                    readValue(param, out _startupTime);
                    // Keeping the snapshot in step with the loaded delay is what lets
                    // IsReallyActive report an alarm with a non-zero delay as active.
                    _currentStartupTime = _startupTime;
                    OnPropertyChanged(nameof(StartupTime));
                    break;
            }
        }

        protected override void OnBluetoothPropertiesLoaded(DeviceProperties properties)
        {
            // A null or empty property set leaves every field unchanged.
            if (properties?.Properties == null || properties.Properties.Count == 0)
                return;
            foreach (int code in properties.Properties.Keys)
            {
                // Codes the device reports but this alarm has no parameter for are skipped.
                if (_bleParamsByCode.ContainsKey(code))
                {
                    BleAlarmParam param = _bleParamsByCode[code];
                    switch (param.meaning)
                    {
                        case "HIGH_TEMP_LIMIT":
                            // Value is unboxed as int, so a boxed value of any other type throws
                            // InvalidCastException; the int is then narrowed to ushort, which in
                            // an unchecked context keeps the low 16 bits, e.g. -1 becomes 65535.
                            // readBleValue receives that raw 16-bit value with the parameter
                            // description.
                            readBleValue(param, (ushort)(int) properties.Properties[code].Value, out _maxTemp);
                            OnPropertyChanged(nameof(MaxTemp));
                            break;
                        case "LOW_TEMP_LIMIT":
                            readBleValue(param, (ushort)(int) properties.Properties[code].Value, out _minTemp);
                            OnPropertyChanged(nameof(MinTemp));
                            break;
                        case "HIGH_TEMP_MONITORING_DELTA_TIME":
                            readBleValue(param, (ushort)(int) properties.Properties[code].Value,
                                out _maxTempMonitoringTime);
                            OnPropertyChanged(nameof(MaxTempMonitoringTime));
                            break;
                        case "LOW_TEMP_MONITORING_DELTA_TIME":
                            readBleValue(param, (ushort)(int) properties.Properties[code].Value,
                                out _minTempMonitoringTime);
                            OnPropertyChanged(nameof(MinTempMonitoringTime));
                            break;
                        case "TIME_TO_WAIT_BEFORE_START_MONITORING":
                            readBleValue(param, (ushort)(int) properties.Properties[code].Value, out _startupTime);
                            // Same snapshot update as in ParseParam, so both load paths leave
                            // IsReallyActive consistent.
                            _currentStartupTime = _startupTime;
                            OnPropertyChanged(nameof(StartupTime));
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the map from Bluetooth code to typed value written to the device. A meaning is
        /// included only when the device has a parameter for it, and its field must then hold a
        /// value, since .Value on a null nullable throws InvalidOperationException. Dictionary.Add
        /// throws ArgumentException if two meanings share one bleCode.
        /// </summary>
        protected override IDictionary<int, KeyValuePair<StreamUtils.DataType, object>> FormatBleProperties()
        {
            Dictionary<int, KeyValuePair<StreamUtils.DataType, object>> dict =
                new Dictionary<int, KeyValuePair<StreamUtils.DataType, object>>();
            if (_bleParamsByMeaning.ContainsKey("HIGH_TEMP_LIMIT"))
                dict.Add(_bleParamsByMeaning["HIGH_TEMP_LIMIT"].bleCode,
                    formatBleProperty(_bleParamsByMeaning["HIGH_TEMP_LIMIT"], _maxTemp.Value));
            if (_bleParamsByMeaning.ContainsKey("LOW_TEMP_LIMIT"))
                dict.Add(_bleParamsByMeaning["LOW_TEMP_LIMIT"].bleCode,
                    formatBleProperty(_bleParamsByMeaning["LOW_TEMP_LIMIT"], _minTemp.Value));
            if (_bleParamsByMeaning.ContainsKey("HIGH_TEMP_MONITORING_DELTA_TIME"))
                dict.Add(_bleParamsByMeaning["HIGH_TEMP_MONITORING_DELTA_TIME"].bleCode,
                    formatBleProperty(_bleParamsByMeaning["HIGH_TEMP_MONITORING_DELTA_TIME"],
                        _maxTempMonitoringTime.Value));
            if (_bleParamsByMeaning.ContainsKey("LOW_TEMP_MONITORING_DELTA_TIME"))
                dict.Add(_bleParamsByMeaning["LOW_TEMP_MONITORING_DELTA_TIME"].bleCode,
                    formatBleProperty(_bleParamsByMeaning["LOW_TEMP_MONITORING_DELTA_TIME"],
                        _minTempMonitoringTime.Value));
            if (_bleParamsByMeaning.ContainsKey("TIME_TO_WAIT_BEFORE_START_MONITORING"))
                dict.Add(_bleParamsByMeaning["TIME_TO_WAIT_BEFORE_START_MONITORING"].bleCode,
                    formatBleProperty(_bleParamsByMeaning["TIME_TO_WAIT_BEFORE_START_MONITORING"],
                        _startupTime.Value));

            // The failure delay has no field of its own: it follows the activation state, taking
            // the default value (with the flag false) when Active and the deactivation value
            // otherwise, and is left out of the map when that lookup gives null.
            if (_bleParamsByMeaning.ContainsKey("TIME_TO_WAIT_BEFORE_START_MONITORING_FOR_FAILURE"))
            {
                double? monitoringForFailureTime;
                if (Active)
                    monitoringForFailureTime =
                        GetParamDefaultValue("TIME_TO_WAIT_BEFORE_START_MONITORING_FOR_FAILURE", false);
                else
                    monitoringForFailureTime =
                        GetParamDeactivationValue("TIME_TO_WAIT_BEFORE_START_MONITORING_FOR_FAILURE");
                if (monitoringForFailureTime.HasValue)
                    dict.Add(_bleParamsByMeaning["TIME_TO_WAIT_BEFORE_START_MONITORING_FOR_FAILURE"].bleCode,
                        formatBleProperty(_bleParamsByMeaning["TIME_TO_WAIT_BEFORE_START_MONITORING_FOR_FAILURE"],
                            monitoringForFailureTime.Value));
            }

            return dict;
        }

        #endregion

        #region Actions

        /// <summary>
        /// Turns the high condition off by writing the deactivation value as its monitoring time;
        /// going through the property refreshes MaxActive and the preview text.
        /// </summary>
        internal void DisableHighCondition()
        {
            double? param = GetParamDeactivationValue("HIGH_TEMP_MONITORING_DELTA_TIME");
            MaxTempMonitoringTime = param;
        }

        internal void DisableLowCondition()
        {
            double? param = GetParamDeactivationValue("LOW_TEMP_MONITORING_DELTA_TIME");
            MinTempMonitoringTime = param;
        }

        /// <summary>
        /// Restores a default monitoring time. If the first default equals the current value, the
        /// default is asked for again with the flag false; e.g. with a current time of 0 and a
        /// first default of 0, the second lookup's value is the one set.
        /// </summary>
        internal void EnableLowCondition()
        {
            double? param = GetParamDefaultValue("LOW_TEMP_MONITORING_DELTA_TIME");
            if (param == _minTempMonitoringTime)
                param = GetParamDefaultValue("LOW_TEMP_MONITORING_DELTA_TIME", false);
            MinTempMonitoringTime = param;
        }

        /// <summary>
        /// Same two-step default lookup as EnableLowCondition, applied to the high condition.
        /// </summary>
        internal void EnableHighCondition()
        {
            double? param = GetParamDefaultValue("HIGH_TEMP_MONITORING_DELTA_TIME");
            if (param == _maxTempMonitoringTime)
                param = GetParamDefaultValue("HIGH_TEMP_MONITORING_DELTA_TIME", false);
            MaxTempMonitoringTime = param;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Reading converts the stored value from LOW_TEMP_LIMIT's unit to Celsius, then to the
        /// app's unit; if the first conversion gives null, the property is null. Writing goes the
        /// other way in one step, from the app's unit straight to the parameter's unit.
        /// </summary>
        public double? MinTemp
        {
            get
            {
                double? celsius = TemperatureConverter
                    .ConvertTemperatureForUser(_minTemp, GetParamUnitOfMeasure("LOW_TEMP_LIMIT"), "CELSIUS");
                if (!celsius.HasValue)
                    return null;
                return AppSettingsHelper.GetTemperatureValueFromCelsius(celsius.Value);
            }
            set
            {
                SetValue(ref _minTemp,
                    TemperatureConverter.ConvertTemperatureForUser(value, AppSettingsHelper.TemperatureUnitOfMeasure,
                        GetParamUnitOfMeasure("LOW_TEMP_LIMIT")), nameof(MinTemp));
                // The preview text embeds MinTemp, so it must be refreshed after each change to
                // the limit.
                OnPropertyChanged(nameof(MinActive));
                OnPropertyChanged(nameof(RaiseConditions));
            }
        }

        /// <summary>
        /// Mirror of MinTemp for HIGH_TEMP_LIMIT, with the same two-step read and one-step write
        /// conversion.
        /// </summary>
        public double? MaxTemp
        {
            get
            {
                double? celsius = TemperatureConverter
                    .ConvertTemperatureForUser(_maxTemp, GetParamUnitOfMeasure("HIGH_TEMP_LIMIT"), "CELSIUS");
                if (!celsius.HasValue)
                    return null;
                return AppSettingsHelper.GetTemperatureValueFromCelsius(celsius.Value);
            }
            set
            {
                SetValue(ref _maxTemp,
                    TemperatureConverter.ConvertTemperatureForUser(value, AppSettingsHelper.TemperatureUnitOfMeasure,
                        GetParamUnitOfMeasure("HIGH_TEMP_LIMIT")), nameof(MaxTemp));
                OnPropertyChanged(nameof(MaxActive));
                OnPropertyChanged(nameof(RaiseConditions));
            }
        }

        /// <summary>
        /// Monitoring times are neither converted nor range-checked here; setting one can flip
        /// MinActive, so both it and the preview are notified.
        /// </summary>
        public double? MinTempMonitoringTime
        {
            get => _minTempMonitoringTime;
            set
            {
                SetValue(ref _minTempMonitoringTime, value, nameof(MinTempMonitoringTime));
                OnPropertyChanged(nameof(MinActive));
                OnPropertyChanged(nameof(RaiseConditions));
            }
        }

        public double? MaxTempMonitoringTime
        {
            get => _maxTempMonitoringTime;
            set
            {
                // Setting this can switch the high condition on or off, which is why MaxActive is
                // notified next.
                SetValue(ref _maxTempMonitoringTime, value, nameof(MaxTempMonitoringTime));
                OnPropertyChanged(nameof(MaxActive));
                OnPropertyChanged(nameof(RaiseConditions));
            }
        }

        /// <summary>
        /// Changes to the startup delay only refresh the preview; they leave _currentStartupTime
        /// untouched.
        /// </summary>
        public double? StartupTime
        {
            get => _startupTime;
            set
            {
                SetValue(ref _startupTime, value, nameof(StartupTime));
                OnPropertyChanged(nameof(RaiseConditions));
            }
        }

        /// <summary>
        /// A condition counts as on unless the base class reports its monitoring time as the
        /// disabled value; validate and RaiseConditions both branch on these two flags.
        /// </summary>
        public bool MaxActive => !IsParamConditionDisabled("HIGH_TEMP_MONITORING_DELTA_TIME", _maxTempMonitoringTime);

        public bool MinActive => !IsParamConditionDisabled("LOW_TEMP_MONITORING_DELTA_TIME", _minTempMonitoringTime);

        /// <summary>
        /// Labels append the app's temperature unit in parentheses, so they match the converted
        /// MinTemp and MaxTemp values.
        /// </summary>
        public string MinTempText => TranslationHelper.Translate("generic_product_min_all_caps") + " (" + AppUnitOfMeasure + ")";

        public string MaxTempText => TranslationHelper.Translate("generic_product_max_all_caps") + " (" + AppUnitOfMeasure + ")";

        /// <summary>
        /// The time labels name minutes; the monitoring times and startup delay are shown as
        /// stored.
        /// </summary>
        public string AfterTimeText => TranslationHelper.Translate("generic_time_all_caps") + " (" + TranslationHelper.Translate("generic_minutes") + ")";

        public string StartupTimeText => TranslationHelper.Translate("generic_start_up_delay_all_caps") + " (" + TranslationHelper.Translate("generic_minutes") + ")";

        /// <summary>
        /// Builds the preview sentence. When Active with both conditions on, the parts are joined
        /// as base text, max clause, translated "or", min clause, then startup clause; with one
        /// condition on, the "or" is left out. Temperatures here are the converted values followed
        /// by the app's unit text.
        /// </summary>
        public override string RaiseConditions
        {
            get
            {
                string result = null;
                if (Active)
                {
                    // When both conditions are off, the fixed message replaces the whole sentence,
                    // including the startup clause.
                    if (!MaxActive && !MinActive)
                    {
                        result = "Both coditions are disabled";
                    }
                    else
                    {
                        result = TranslationHelper.Translate("probe_configuration_preview_text_base");
                        if (MaxActive)
                        {
                            result += " " + string.Format(TranslationHelper.Translate("probe_configuration_preview_text_max"),
                                    MaxTemp + AppSettingsHelper.TemperatureUnitOfMeasureText,
                                    MaxTempMonitoringTime);
                            // The "or" goes in only when a min clause will follow it.
                            if (MinActive)
                            {
                                result += " " + TranslationHelper.Translate("generic_or");
                            }
                        }

                        if (MinActive)
                        {
                            result += " " + string.Format(TranslationHelper.Translate("probe_configuration_preview_text_min"),
                                    MinTemp + AppSettingsHelper.TemperatureUnitOfMeasureText,
                                    MinTempMonitoringTime);
                        }

                        result += " " + string.Format(TranslationHelper.Translate("probe_configuration_preview_text_startup"),
                                      StartupTime);
                    }
                }
                else
                {
                    // An inactive alarm yields this fixed message regardless of the stored values.
                    result = "Alarms are disabled";
                }

                return result;
            }
        }

        /// <summary>
        /// When the alarm is switched on and the startup delay still holds its disabled value, a
        /// default delay is put back, using the same second lookup as EnableLowCondition when the
        /// first default equals the current delay.
        /// </summary>
        protected override void OnActive()
        {
            base.OnActive();
            if (IsParamConditionDisabled("TIME_TO_WAIT_BEFORE_START_MONITORING", _startupTime))
            {
                double? param = GetParamDefaultValue("TIME_TO_WAIT_BEFORE_START_MONITORING");
                if (param == _startupTime)
                    param = GetParamDefaultValue("TIME_TO_WAIT_BEFORE_START_MONITORING", false);
                StartupTime = param;
            }
        }

        /// <summary>
        /// Switching off writes the deactivation value for the startup delay through the property,
        /// which also refreshes the preview.
        /// </summary>
        protected override void OnDisable()
        {
            base.OnDisable();
            double? param = GetParamDeactivationValue("TIME_TO_WAIT_BEFORE_START_MONITORING");
            StartupTime = param;
        }

        public string AppUnitOfMeasure => AppSettingsHelper.TemperatureUnitOfMeasureText;

        #endregion

        #region Iplementation

        /// <summary>
        /// Builds the server update by comparing the saved state (_alarmConfig.Active) with the
        /// edited state (Active). Active to inactive removes the alarm by its target guid and, if
        /// an active auxiliary alarm exists, removes it and resets the failure delay to its
        /// deactivation value. Inactive to active appends the source guids and sets the failure
        /// delay default. With no change, only the parameter replaces below are sent.
        /// </summary>
        protected override JsonPatch GetPatch()
        {
            JsonPatch list = new JsonPatch();
            if (_alarmConfig.Active)
            {
                if (!Active)
                {
                    list.list.Add(new JsonPatchValue(JsonPatchValue.OpType.REMOVE,
                        "/alarms/active/" + _alarmConfig.TargetAlarmType.guid, ""));
                    if (_auxiliaryAlarmConfig != null && _auxiliaryAlarmConfig.Active)
                    {
                        list.list.Add(new JsonPatchValue(JsonPatchValue.OpType.REMOVE,
                            "/alarms/active/" + _auxiliaryAlarmConfig.TargetAlarmType.guid, ""));
                        list.list.Add(new JsonPatchValue(JsonPatchValue.OpType.REPLACE,
                            "/alarms/params/TIME_TO_WAIT_BEFORE_START_MONITORING_FOR_FAILURE",
                            GetParamDeactivationValue("TIME_TO_WAIT_BEFORE_START_MONITORING_FOR_FAILURE")));
                    }
                }
            }
            else if (Active)
            {
                // In JSON Patch the "-" index appends to the end of the array, so the alarm is
                // added without knowing its position.
                list.list.Add(new JsonPatchValue(JsonPatchValue.OpType.ADD, "/alarms/active/-",
                    _alarmConfig.SourceAlarmTypeGuid));
                if (_auxiliaryAlarmConfig != null && !_auxiliaryAlarmConfig.Active)
                {
                    list.list.Add(new JsonPatchValue(JsonPatchValue.OpType.ADD, "/alarms/active/-",
                        _auxiliaryAlarmConfig.SourceAlarmTypeGuid));
                    list.list.Add(new JsonPatchValue(JsonPatchValue.OpType.REPLACE,
                        "/alarms/params/TIME_TO_WAIT_BEFORE_START_MONITORING_FOR_FAILURE",
                        GetParamDefaultValue("TIME_TO_WAIT_BEFORE_START_MONITORING_FOR_FAILURE", false)));
                }
            }

            // These five replaces are always appended and carry the raw fields, so temperatures go
            // out in each parameter's own unit, not the app's.
            list.list.Add(new JsonPatchValue(JsonPatchValue.OpType.REPLACE,
                "/alarms/params/TIME_TO_WAIT_BEFORE_START_MONITORING", _startupTime));
            list.list.Add(new JsonPatchValue(JsonPatchValue.OpType.REPLACE, "/alarms/params/LOW_TEMP_LIMIT",
                _minTemp));
            list.list.Add(new JsonPatchValue(JsonPatchValue.OpType.REPLACE, "/alarms/params/HIGH_TEMP_LIMIT",
                _maxTemp));
            list.list.Add(new JsonPatchValue(JsonPatchValue.OpType.REPLACE,
                "/alarms/params/LOW_TEMP_MONITORING_DELTA_TIME", _minTempMonitoringTime));
            list.list.Add(new JsonPatchValue(JsonPatchValue.OpType.REPLACE,
                "/alarms/params/HIGH_TEMP_MONITORING_DELTA_TIME", _maxTempMonitoringTime));

            return list;
        }

        /// <summary>
        /// A null delay counts as 0. Example: a loaded delay of 5 gives true, while 0 or null gives
        /// false, whatever StartupTime has been edited to since.
        /// </summary>
        protected override bool IsReallyActive()
        {
            return (_currentStartupTime ?? 0) > 0;
        }

        #endregion

        #region Validations

        /// <summary>
        /// The min/max order check runs first and returns on failure; then the backbone checks run
        /// joined by &amp;&amp;, so evaluation stops at the first one that fails. The comparison
        /// uses the converted values, which share the app's unit; e.g. MinTemp 10 and MaxTemp 10
        /// fail, because equal limits are rejected.
        /// </summary>
        protected override bool validate()
        {
            if (MinActive && MaxActive)
            {
                double? min = MinTemp;
                double? max = MaxTemp;

                // On nullables, >= is already false when either side is null; the HasValue checks
                // state that case explicitly.
                if (min >= max && min.HasValue && max.HasValue)
                {
                    Error = TranslationHelper.Translate("validator.min_must_be_lower_then_max");
                    return false;
                }
            }

            // Without backbone parameters there are no ranges to check against, so the error is
            // cleared and the values accepted. The monitoring times are not part of this chain.
            if (_backboneParam != null && _backboneParam.Count > 0)
                return IsMinValid(_backboneParam) && IsMaxValid(_backboneParam) && IsStartupTimeValid(_backboneParam);
            Error = null;
            return true;
        }

        /// <summary>
        /// Each helper checks one stored field, in its stored unit, against the backbone parameter
        /// of that meaning, passing a translated label for the message.
        /// </summary>
        private bool IsStartupTimeValid(Dictionary<string, ConfigurationBackboneAlarmParam> pParams)
        {
            return IsParamValid(pParams, "TIME_TO_WAIT_BEFORE_START_MONITORING", _startupTime, TranslationHelper.Translate("generic_start_up_delay_all_caps"));
        }

        private bool IsMinTimeValid(Dictionary<string, ConfigurationBackboneAlarmParam> pParams)
        {
            return IsParamValid(pParams, "LOW_TEMP_MONITORING_DELTA_TIME", _minTempMonitoringTime, TranslationHelper.Translate(""));
        }

        private bool IsMaxTimeValid(Dictionary<string, ConfigurationBackboneAlarmParam> pParams)
        {
            return IsParamValid(pParams, "HIGH_TEMP_MONITORING_DELTA_TIME", _maxTempMonitoringTime, TranslationHelper.Translate(""));
        }

        private bool IsMaxValid(Dictionary<string, ConfigurationBackboneAlarmParam> pParams)
        {
            return IsParamValid(pParams, "HIGH_TEMP_LIMIT", _maxTemp, TranslationHelper.Translate("generic_product_max_all_caps"));
        }

        private bool IsMinValid(Dictionary<string, ConfigurationBackboneAlarmParam> pParams)
        {
            return IsParamValid(pParams, "LOW_TEMP_LIMIT", _minTemp, TranslationHelper.Translate("generic_product_min_all_caps"));
        }

        #endregion
    }
}
