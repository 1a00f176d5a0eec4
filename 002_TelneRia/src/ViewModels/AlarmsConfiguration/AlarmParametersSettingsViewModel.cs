/*
 * Backs the editing screen for one alarm's parameters. The constructor indexes the alarm's
 * configured and backbone parameters by meaning and by BLE code, and derived classes turn each
 * backbone parameter into editable state through ParseParam. Assigning BleDevice reads every
 * indexed BLE code from a connected device as UINT16 and passes the result to
 * OnBluetoothPropertiesLoaded, where readBleValue converts raw numbers into display units.
 * SaveAsync validates, tries a BLE write of values encoded with formatBleProperty, then sends
 * GetPatch's JSON patch to the API. Active and Open drive the collapsed or expanded look through
 * RaiseConditionsVisible, TitleColor and ConfigContainerBackgroundColor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Bluetooth;
using Bluetooth.dataModel;
using Bluetooth.utils;
using Telneria.Helpers;
using Telneria.Models;
using Telneria.Models.Api;
using Telneria.Models.Api.Configuration;
using Telneria.Services.Data.RestApi;
using Xamarin.Forms;

namespace Telneria.ViewModels.AlarmsConfiguration
{
        /// <summary>
        /// The base ParseParam and GetPatch throw NotSupportedException, so a derived class must
        /// override ParseParam whenever the alarm has backbone params, and must override GetPatch
        /// before a valid save can reach the API.
        /// </summary>
        public class AlarmParametersSettingsViewModel : BaseViewModel
    {
        private bool _active;
        protected AlarmConfig _alarmConfig;
        protected AlarmConfig _auxiliaryAlarmConfig;

        /// <summary>
        /// Result of ValidateParam; IsParamValid gives both range results the same message and
        /// gives NOT_ALLOWED_VALUE the allowed-values message.
        /// </summary>
        protected enum ValidationResult {
            LOWER_THEN_MIN,GREATER_THEN_MAX,NOT_ALLOWED_VALUE, VALID
        }
        private string _error;

        private bool _open;

        /// <summary>
        /// Filled by ParseParams; a repeated meaning in BackboneParams makes Dictionary.Add throw
        /// during construction.
        /// </summary>
        protected Dictionary<string, ConfigurationBackboneAlarmParam> _backboneParam =
            new Dictionary<string, ConfigurationBackboneAlarmParam>(); // key = meaning
        /// <summary>
        /// This map and _bleParamsByMeaning hold the same BleAlarmParam instances; configured
        /// params are indexed first, and backbone params only add meanings not already present.
        /// </summary>
        protected Dictionary<int, BleAlarmParam> _bleParamsByCode = new Dictionary<int, BleAlarmParam>(); // key = bleCode
        protected Dictionary<string, BleAlarmParam> _bleParamsByMeaning = new Dictionary<string, BleAlarmParam>(); // key = meaning
        /// <summary>
        /// Holds the values currently saved for the alarm; readValue and GetParamDefaultValue
        /// prefer these over backbone defaults.
        /// </summary>
        protected Dictionary<string, DataConfigurationAlarmParam> _configuredParam =
            new Dictionary<string, DataConfigurationAlarmParam>(); // key = meaning

        private String _updatingDate;

        private BleDevice? bleDevice;
        private bool loadingProperties = false;
        /// <summary>
        /// Starts true so IsLoading reports busy while the constructor parses params; a readonly
        /// field can still be reassigned inside the constructor, which clears it at the end.
        /// </summary>
        private readonly bool loading = true;
        public bool IsLoading => loading || loadingProperties;

        /// <summary>
        /// The lookup maps must be filled before IsReallyActive runs, because overrides may read
        /// parsed state; Active is the stored flag narrowed by that check. ParseParam and
        /// IsReallyActive are virtual, so overrides run here before any derived constructor body.
        /// </summary>
        public AlarmParametersSettingsViewModel(AlarmConfig alarmConfig)
        {
            _alarmConfig = alarmConfig;
            _active = alarmConfig.Active;
            ParseParams();
            Active = _active && IsReallyActive();
            PropertiesCancellation = new CancellationTokenSource();
            loading = false;
            OnPropertyChanged(nameof(this.IsLoading));
        }

        /// <summary>
        /// One token source shared by the BLE read in GetProperties and the BLE write in SaveAsync.
        /// </summary>
        private readonly CancellationTokenSource PropertiesCancellation;

        public BleDevice? BleDevice
        {
            get => bleDevice;
            // Every assignment starts a property read, even of the same device or of null;
            // GetProperties itself skips null or disconnected devices.
            set
            {
                SetValue(ref bleDevice, value);
                GetProperties();
            }
        }

        public bool LoadingProperties
        {
            get => loadingProperties;
            set
            {
                SetValue(ref loadingProperties, value);
                OnPropertyChanged(nameof(this.IsLoading));
            }
        }

        public string Error
        {
            get => _error;
            set
            {
                SetValue(ref _error, value);
                OnPropertyChanged(nameof(IsError));
            }
        }

        /// <summary>
        /// Only null means no error; an empty string still counts as an error.
        /// </summary>
        public bool IsError => _error != null;

        public AlarmConfig AuxiliaryAlarmConfig
        {
            get => _auxiliaryAlarmConfig;
            set => SetValue(ref _auxiliaryAlarmConfig, value);
        }

        public bool Open
        {
            get => _open;
            set
            {
                SetValue(ref _open, value);
                OnPropertyChanged(nameof(RaiseConditionsVisible));
                OnPropertyChanged(nameof(ConfigContainerBackgroundColor));
            }
        }

        public bool Active
        {
            get => _active;
            set
            {
                SetValue(ref _active, value);
                OnPropertyChanged(nameof(RaiseConditionsVisible));
                OnPropertyChanged(nameof(TitleColor));
            }
        }

        /// <summary>
        /// Only temperature-probe range alarms and long-open switch or door alarms get a label; any
        /// other alarm type yields null.
        /// </summary>
        public string AlarmText
        {
            get
            {
                if (_alarmConfig.SourceAlarmTypeGuid == AlarmType.TEMPERATURE_PROBE_OUT_OF_RANGE)
                {
                    return _alarmConfig.DataSource.name + ": " + TranslationHelper.Translate("generic_temperature_out_of_renge");
                }

                if (_alarmConfig.SourceAlarmTypeGuid == AlarmType.SWITCH_OPEN_FOR_LONG_TIME
                    || _alarmConfig.SourceAlarmTypeGuid == AlarmType.DOOR_OPEN_FOR_LONG_TIME)
                {
                    return _alarmConfig.DataSource.name + ": " + TranslationHelper.Translate("generic_switch");
                }

                return null;
            }
        }

        public string Subtitle
        {
            get
            {
                if (_alarmConfig == null)
                {
                    return null;
                }

                return string.Format(TranslationHelper.Translate("nav_fragment_task_alarms_configuration_subtitle"),
                    _alarmConfig.DiagnosticType.name);
            }
        }

        public string UpdatingDate
        {
            get => _updatingDate;
            set
            {
                SetValue(ref _updatingDate, value);
                OnPropertyChanged(nameof(EditingRemotelyString));
            }
        }

        public bool EditingRemotely
        {
            // Keeps the latest parsed updatingFrom across all configured params; for example,
            // params updating from 10:00 and 10:05 on the same day give 10:05. As a side effect it
            // sets UpdatingDate, which also refreshes EditingRemotelyString.
            get
            {
                DateTime? lastDate = null;
                foreach (var param in _alarmConfig.Params.ConfiguredParams)
                {
                    if (param.updatingFrom != null)
                    {
                        if (!lastDate.HasValue)
                        {
                            lastDate = DateUtils.ParseZoned(param.updatingFrom);
                        }
                        else
                        {
                            var current = DateUtils.ParseZoned(param.updatingFrom);
                            if (current > lastDate)
                            {
                                lastDate = current;
                            }
                        }
                    }
                }

                if (lastDate.HasValue)
                {
                    UpdatingDate = DateUtils.FormatDateWithTime(lastDate.Value, false, true);
                }

                return lastDate.HasValue;
            }
        }

        /// <summary>
        /// Reads UpdatingDate, which stays empty until EditingRemotely has been evaluated and found
        /// a date.
        /// </summary>
        public string EditingRemotelyString => string.Format(TranslationHelper.Translate("element_configuration_update_in_progress"), UpdatingDate);

        /// <summary>
        /// The conditions summary shows only for an active alarm whose editor is collapsed.
        /// </summary>
        public bool RaiseConditionsVisible => Active && !Open;

        public virtual string RaiseConditions => "Override in the dedicated input configuration";

        public Color ConfigContainerBackgroundColor
        {
            get
            {
                if (!Open)
                {
                    return (Color)Application.Current.Resources["Light"];
                }
                else
                {
                    return (Color)Application.Current.Resources["Primary"];
                }
            }
        }

        public Color TitleColor
        {
            get
            {
                if (!Active)
                {
                    return (Color)Application.Current.Resources["Grey1"];
                }
                else
                {
                    return (Color)Application.Current.Resources["Accent"];
                }
            }
        }

        
        /// <summary>
        /// Configured params are indexed first so their BLE metadata wins when the same meaning
        /// also appears in the backbone. Every backbone param is then passed to ParseParam, whether
        /// or not it was configured. Dictionary.Add throws on a repeated meaning or BLE code, which
        /// aborts construction.
        /// </summary>
        protected void ParseParams()
        {
            foreach (var param in _alarmConfig.Params.ConfiguredParams)
            {
                _configuredParam.Add(param.meaning, param);
                BleAlarmParam bleParam =
                    new BleAlarmParam(param.meaning, param.bleCode, param.bleUnitOfMeasure, param.bleType, param.unitOfMeasure);
                _bleParamsByMeaning.Add(param.meaning, bleParam);
                _bleParamsByCode.Add(param.bleCode, bleParam);
            }

            foreach (var param in _alarmConfig.Params.BackboneParams)
            {
                _backboneParam.Add(param.meaning, param);
                if (!_bleParamsByMeaning.ContainsKey(param.meaning))
                {
                    BleAlarmParam bleParam = new BleAlarmParam(param.meaning, param.bleCode, param.bleUnitOfMeasure,
                        param.bleType, param.unitOfMeasure);
                    _bleParamsByMeaning.Add(param.meaning, bleParam);
                    _bleParamsByCode.Add(param.bleCode, bleParam);
                }
                ParseParam(param);
            }
        }

        /// <summary>
        /// Being async void, exceptions cannot reach the caller, so both try blocks log to the
        /// console. The LoadingProperties guard drops a request made while a read is in progress
        /// instead of queueing it.
        /// </summary>
        private async void GetProperties()
        {
            try
            {

                if (LoadingProperties)
                {
                    return;
                }

                if (_bleParamsByMeaning.Count > 0 && bleDevice != null && bleDevice.IsConnected())
                {
                    LoadingProperties = true;

                    // Every parameter is requested as a 16-bit unsigned value, which matches the
                    // ushort that readBleValue expects.
                    Dictionary<int, StreamUtils.DataType> properties = new Dictionary<int, StreamUtils.DataType>();
                    foreach (var param in _bleParamsByMeaning.Values)
                    {
                        properties.Add(param.bleCode, StreamUtils.DataType.UINT16);
                    }

                    try
                    {
                        var deviceProperties = await bleDevice.GetProperties(properties, PropertiesCancellation.Token);
                        OnBluetoothPropertiesLoaded(deviceProperties);
                        
                        LoadingProperties = false;
                    }
                    catch (Exception e)
                    {
                        Console.Write(e);
                        // LoadingProperties is cleared on both success and failure so the next
                        // BleDevice assignment can read again.
                        LoadingProperties = false;
                    }
                }
            } catch (Exception e) {
                Console.Write(e);
            }
        }

        protected virtual void OnBluetoothPropertiesLoaded(DeviceProperties properties)
        {
        }

        /// <summary>
        /// Gives the configured value when the meaning was configured, even if that value is null,
        /// and otherwise the backbone default.
        /// </summary>
        protected void readValue(ConfigurationBackboneAlarmParam param, out double? val)
        {
            if (_configuredParam.TryGetValue(param.meaning, out var clParam))
            {
                val = clParam.value;
            }
            else
            {
                val = param.defaultValue;
            }
        }

        /// <summary>
        /// Converts a raw UINT16 from the device into the display unit. For example,
        /// TENTHS_OF_KELVIN 2980 to CELSIUS gives 298.0 - 273 = 25. SECONDS to MINUTES uses integer
        /// division, so 120 gives 2. An unrecognised unit pair returns the raw number.
        /// </summary>
        protected void readBleValue(BleAlarmParam param, ushort value, out double? val)
        {
            if (param.bleUnitOfMeasure.Equals(param.unitOfMeasure))
            {
                val = value;
            }
            else if (param.bleUnitOfMeasure.Equals("TENTHS_OF_KELVIN") && param.unitOfMeasure.Equals("CELSIUS"))
            {
                // Inner unit is CELSIUS
                val = Math.Round((value / 10d) - 273d, 2);
            }
            else if (param.bleUnitOfMeasure.Equals("SECONDS") && param.unitOfMeasure.Equals("MINUTES"))
            {
                // Inner unit is SECONDS
                val = value / 60;
            }
            else if (param.bleUnitOfMeasure.Equals("MINUTES") && param.unitOfMeasure.Equals("SECONDS"))
            {
                // Inner unit is SECONDS
                val = value * 60;
            }
            else
            {
                // Not able to interpret unit of measure!
                val = value;
            }
        }

        /// <summary>
        /// Reverses readBleValue for writing: the display value goes back to the device unit, is
        /// cast to int and is tagged UINT16. For example, 25 CELSIUS becomes (25 + 273) * 10 = 2980
        /// TENTHS_OF_KELVIN. The unit pairs exclude each other, so at most one branch sets
        /// formatted; unlike readBleValue, an unknown pair throws InvalidDataException.
        /// </summary>
        protected KeyValuePair<StreamUtils.DataType, Object> formatBleProperty(BleAlarmParam param, double val)
        {
            int? formatted = null;
            if (param.bleUnitOfMeasure.Equals(param.unitOfMeasure))
            {
                formatted = (int) val;
            }

            if (param.bleUnitOfMeasure.Equals("TENTHS_OF_KELVIN") && param.unitOfMeasure.Equals("CELSIUS"))
            {
                formatted = (int) ((val + 273) * 10);
            }

            if (param.bleUnitOfMeasure.Equals("SECONDS") && param.unitOfMeasure.Equals("MINUTES"))
            {
                formatted = (int) (val * 60);
            }

            if (param.bleUnitOfMeasure.Equals("MINUTES") && param.unitOfMeasure.Equals("SECONDS"))
            {
                formatted = (int) (val / 60);
            }

            if (formatted == null)
            {
                throw new InvalidDataException();
            }

            return new KeyValuePair<StreamUtils.DataType, object>(StreamUtils.DataType.UINT16, formatted);
        }

        /// <summary>
        /// Does nothing when validate fails. A BLE write is tried only with a connected device; any
        /// exception is logged and leaves setViaBle false, and the save still goes to the API with
        /// that flag. The page navigates back only when the API returns a response body.
        /// </summary>
        internal async Task SaveAsync()
        {
            if (validate())
            {
                bool setViaBle = false;
                try
                {
                    if (BleDevice != null
                        && BleDevice.IsConnected())
                    {
                        await bleDevice.SetProperties(FormatBleProperties(), PropertiesCancellation.Token);
                        setViaBle = true;
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                }

                JsonPatch patch = GetPatch();
                var response = await ApiRepository.UpdateAlarmConfiguration(_alarmConfig.TelemetryDeviceGuid,
                    _alarmConfig.DataSource.guid, patch, setViaBle);
                if (response.Response != null)
                {
                    await App.NavigationService.GoBack(1u, true);
                }
            }
        }

        /// <summary>
        /// The base returns an empty map, so without an override no parameters are written over
        /// BLE.
        /// </summary>
        protected virtual IDictionary<int, KeyValuePair<StreamUtils.DataType, Object>> FormatBleProperties()
        {
            return new Dictionary<int, KeyValuePair<StreamUtils.DataType, object>>();
        }

        protected virtual bool validate()
        {
            return true;
        }

        protected virtual JsonPatch GetPatch()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Prefers the configured param's unit and falls back to the backbone one; the meaning must
        /// be in at least one of the two maps, because bParam is dereferenced when no configured
        /// param exists.
        /// </summary>
        protected string GetParamUnitOfMeasure(string paramMeaning)
        {
            _configuredParam.TryGetValue(paramMeaning, out DataConfigurationAlarmParam? param);
            _backboneParam.TryGetValue(paramMeaning, out ConfigurationBackboneAlarmParam? bParam);
            if (param != null)
            {
                return param.unitOfMeasure;
            }

            return bParam.unitOfMeasure;
        }

        /// <summary>
        /// The meaning must be in the backbone map, because the looked-up param is dereferenced
        /// directly.
        /// </summary>
        protected double? GetParamDeactivationValue(string paramMeaning)
        {
            _backboneParam.TryGetValue(paramMeaning, out ConfigurationBackboneAlarmParam backboneParam);
            return backboneParam.deactivationValue;
        }

        /// <summary>
        /// True only when both values are non-null and equal; for example, deactivation value 0
        /// with val 0 returns true, and a null val always returns false.
        /// </summary>
        protected bool IsParamConditionDisabled(string paramMeaning, double? val) {
            return val.HasValue && GetParamDeactivationValue(paramMeaning).HasValue && val == GetParamDeactivationValue(paramMeaning);
        }

        protected string GetParamBleUnitOfMeasure(string paramMeaning)
        {
            _configuredParam.TryGetValue(paramMeaning, out DataConfigurationAlarmParam param);
            _backboneParam.TryGetValue(paramMeaning, out ConfigurationBackboneAlarmParam bParam);
            if (param != null)
            {
                return param.bleUnitOfMeasure;
            }

            return bParam.bleUnitOfMeasure;
        }

        /// <summary>
        /// With returnCurrent true, the default, a configured value wins even when it is null. With
        /// false, or with no configured param, it returns the backbone default, so the meaning must
        /// then be in the backbone map.
        /// </summary>
        protected double? GetParamDefaultValue(string paramMeaning,bool returnCurrent = true)
        {
            _configuredParam.TryGetValue(paramMeaning, out DataConfigurationAlarmParam configuredParam);
            _backboneParam.TryGetValue(paramMeaning, out ConfigurationBackboneAlarmParam param);
            if(configuredParam!=null&&returnCurrent) { 
                return configuredParam.value;
            }
            return param.defaultValue;
        }

        protected virtual void ParseParam(ConfigurationBackboneAlarmParam param)
        {
            throw new NotSupportedException();
        }

        protected virtual bool IsReallyActive()
        {
            return _active;
        }

        /// <summary>
        /// Switching on also expands the editor and switching off collapses it; the matching hook
        /// runs only after both properties have been updated.
        /// </summary>
        public void Toggle(bool active)
        {
            Active = active;
            Open = active;
            if (active)
                OnActive();
            else
                OnDisable();
        }

        protected virtual void OnDisable()
        {
        }

        protected virtual void OnActive()
        {
        }

        /// <summary>
        /// Only expands or collapses the editor; Active is left unchanged.
        /// </summary>
        public void Toggle()
        {
            Open = !Open;
        }

        /// <summary>
        /// A meaning absent from pParams counts as valid. Every call overwrites Error: an invalid
        /// param sets a message and a valid one clears it, so after several calls in a row only the
        /// last result remains.
        /// </summary>
        protected bool IsParamValid(Dictionary<string,ConfigurationBackboneAlarmParam> pParams, string alarmMeaning, double? value, string paramName)
        {
            if (pParams.ContainsKey(alarmMeaning))
            {
                var param = pParams[alarmMeaning];
                ValidationResult validation = ValidateParam(param,value);
                if (validation != ValidationResult.VALID)
                {
                    string error = "";
                    switch (validation)
                    {
                        case ValidationResult.LOWER_THEN_MIN:
                        case ValidationResult.GREATER_THEN_MAX:   
                        {
                            error = NotInRangeError(param, paramName);
                            break;
                        }   
                        case ValidationResult.NOT_ALLOWED_VALUE:
                        {
                            error = NotAllowedError(param, paramName);
                            break;
                        }   
                    }
                    Error = error;
                    return false;
                }
            }

            Error = null;
            return true;
        }

        protected ValidationResult ValidateParam(ConfigurationBackboneAlarmParam pParam, double? value)
        {
            // A missing validator or a null value passes. The minimum is checked before the
            // maximum; with min 0 and max 10, -1 gives LOWER_THEN_MIN, 11 gives GREATER_THEN_MAX
            // and 5 gives VALID.
            if (pParam.validator == null || value == null)
                return ValidationResult.VALID;
            if ((pParam.validator.minValue != null) && (value < pParam.validator.minValue))
                return ValidationResult.LOWER_THEN_MIN;
            if ((pParam.validator.maxValue != null) && (value > pParam.validator.maxValue))
                return ValidationResult.GREATER_THEN_MAX;

            return ValidationResult.VALID;
        }

        protected string NotAllowedError(ConfigurationBackboneAlarmParam configurationBackboneAlarmParam, string propertyName)
        {

            return string.Format(TranslationHelper.Translate("error.not_allowed_values"), propertyName, GetAllowedParamsText(configurationBackboneAlarmParam));

        }

        /// <summary>
        /// Chooses the message by which bounds exist: both give the range message, only a minimum
        /// gives the greater-than message, and otherwise the lower-than message is used. For
        /// example, min 0 and max 10 with unit CELSIUS fill the range text with the name, "0
        /// CELSIUS" and "10 CELSIUS".
        /// </summary>
        protected string NotInRangeError(ConfigurationBackboneAlarmParam configurationBackboneAlarmParam, string propertyName)
        {
            if (configurationBackboneAlarmParam.validator.minValue != null && configurationBackboneAlarmParam.validator.maxValue != null)
            {
                return string.Format(TranslationHelper.Translate("error.not_in_range"), propertyName, GetMinValueAllowedParam(configurationBackboneAlarmParam), GetMaxValueAllowedParam(configurationBackboneAlarmParam));
            }
            if (configurationBackboneAlarmParam.validator.minValue != null)
            {
                return string.Format(TranslationHelper.Translate("error.param_must_be_greater_then"), propertyName, GetMinValueAllowedParam(configurationBackboneAlarmParam));
            }
            return string.Format(TranslationHelper.Translate("error.param_must_be_lower_then"), propertyName, GetMaxValueAllowedParam(configurationBackboneAlarmParam));
        }
        private string GetMaxValueAllowedParam(ConfigurationBackboneAlarmParam configuration)
        {
            return configuration.validator.maxValue.ToString()+
                (configuration.unitOfMeasure != null ? " "+configuration.unitOfMeasure : "");
        }

        private string GetMinValueAllowedParam(ConfigurationBackboneAlarmParam configuration)
        {
            return configuration.validator.minValue.ToString() +
                (configuration.unitOfMeasure != null ? " " + configuration.unitOfMeasure : "");
        }
        /// <summary>
        /// Joins allowedValues, adding the unit to each when one exists, with ", " between items
        /// but not after the last. For example, 5 and 10 with MINUTES give "5 MINUTES, 10 MINUTES";
        /// an empty list gives an empty string.
        /// </summary>
        private string GetAllowedParamsText(ConfigurationBackboneAlarmParam configuration)
        {
            var allowes = "";
            var i = 0;
            foreach(string val in configuration.validator.allowedValues) {
                allowes += val + (configuration.unitOfMeasure != null ? " " + configuration.unitOfMeasure : "") +(i != configuration.validator.allowedValues.Count -1 ? ", " : "");
                i++;
            }
            return allowes;
        }





        /// <summary>
        /// Pairs a meaning with its BLE code and both units: bleUnitOfMeasure is the unit the
        /// device stores and unitOfMeasure the unit the screen shows, and readBleValue and
        /// formatBleProperty convert between them.
        /// </summary>
        public class BleAlarmParam
        {
            public string meaning { get; set; }
            public int bleCode { get; set; }

            public BleAlarmParam(string _meaning, int _bleCode, string _bleUnitOfMeasure, string _bleType,
                string _unitOfMeasure)
            {
                this.meaning = _meaning;
                this.bleCode = _bleCode;
                this.bleUnitOfMeasure = _bleUnitOfMeasure;
                this.bleType = _bleType;
                this.unitOfMeasure = _unitOfMeasure;
            }

            public string bleUnitOfMeasure { get; set; }
            public string bleType { get; set; }
            public string unitOfMeasure { get; set; }
        }
    }
}
