/*
 * Edits a switch-type alarm as three values: a switch polarity (0 for normally closed, otherwise
 * open), an alarm delay and a startup wait time. Values come in either from backbone parameters
 * through ParseParam or from Bluetooth device properties through OnBluetoothPropertiesLoaded, and
 * both paths map the high-level delta to state 0 and the low-level delta to state 1. On the way
 * out, FormatBleProperties and GetPatch write the delay only into the parameter that matches
 * SwitchState and write 0 into the other. Each setter raises RaiseConditions so the preview text
 * follows every edit.
 */
#region

using System;
using System.Collections.Generic;
using Bluetooth.dataModel;
using Bluetooth.utils;
using Telneria.Helpers;
using Telneria.Models;
using Telneria.Models.Api.Configuration;
using Telneria.Models.Api;
using static Bluetooth.utils.StreamUtils;

#endregion

namespace Telneria.ViewModels.AlarmsConfiguration;

public class SwitchAlarmParametersSettingsViewModel : AlarmParametersSettingsViewModel
{
    private short? _switchState;
    private double? _alarmDelay;
    private double? _startupTime;

    /// <summary>
    /// ComboBoxStatus compares incoming text against these translated strings, so the combo box
    /// items must be these same strings.
    /// </summary>
    public readonly string GENERALY_CLOSED = TranslationHelper.Translate("normally_closed");
    public readonly string GENERALY_OPEN = TranslationHelper.Translate("normally_open");

    public SwitchAlarmParametersSettingsViewModel(AlarmConfig alarmConfig) : base(alarmConfig)
    {
        
    }

    /// <summary>
    /// Changing the state also notifies ComboBoxStatus and RaiseConditions, because both are
    /// computed from it.
    /// </summary>
    public short? SwitchState
    {
        get => _switchState;
        set
        {
            SetValue(ref _switchState, value);
            OnPropertyChanged(nameof(ComboBoxStatus));
            OnPropertyChanged(nameof(RaiseConditions));
        }
    }

    public double? AlarmDelay
    {
        get => _alarmDelay;
        set
        {
            SetValue(ref _alarmDelay, value);
            OnPropertyChanged(nameof(RaiseConditions));
        }
    }

    public double? StartupTime
    {
        get => _startupTime;
        set
        {
            SetValue(ref _startupTime, value);
            OnPropertyChanged(nameof(RaiseConditions));
        }
    }

    /// <summary>
    /// Only a state of 0 shows as closed, so a null state shows as open. In the setter, any text
    /// other than the closed string sets the state to 1.
    /// </summary>
    public string ComboBoxStatus 
    {
        get
        {
            if (SwitchState == 0)
                return GENERALY_CLOSED;
            else
                return GENERALY_OPEN;
        }
        set
        {
            if (value == GENERALY_CLOSED)
                SwitchState = 0;
            else
                SwitchState = 1;
        }
    }

    /// <summary>
    /// A delta changes the state only when it is positive, so the 0 stored in the unused parameter
    /// does not override the used one. For example, HIGH=5 and LOW=0 give state 0 with delay 5 in
    /// either order. If both deltas are positive, the one parsed last wins.
    /// </summary>
    protected override void ParseParam(ConfigurationBackboneAlarmParam param)
    {
        switch (param.meaning)
        {
            case "HIGH_LOGIC_LEVEL_MONITORING_DELTA_TIME":
                {
                    readValue(param, out double? delta);
                    if (delta > 0)
                    {
                        SwitchState = 0;
                        AlarmDelay = delta;
                    }
                }
                break;
            case "LOW_LOGIC_LEVEL_MONITORING_DELTA_TIME":
                {
                    readValue(param, out double? delta);
                    if (delta > 0)
                    {
                        SwitchState = 1;
                        AlarmDelay = delta;
                    }
                }
                break;
            case "TIME_TO_WAIT_BEFORE_START_MONITORING":
                // The backing field is written directly, so the StartupTime notification has to be
                // raised by hand.
                readValue(param, out _startupTime);
                OnPropertyChanged(nameof(StartupTime));
                break;
        }
    }

    /// <summary>
    /// Only codes that have a known parameter in _bleParamsByCode are handled. Each raw value is
    /// unboxed as int and narrowed to ushort before readBleValue converts it. The positive-delta
    /// rule is the same as in ParseParam.
    /// </summary>
    protected override void OnBluetoothPropertiesLoaded(DeviceProperties properties)
    {
        if (properties == null || properties.Properties == null || properties.Properties.Count == 0) return;

        foreach (var code in properties.Properties.Keys)
            if (_bleParamsByCode.ContainsKey(code))
                switch (_bleParamsByCode[code].meaning)
                {
                    case "HIGH_LOGIC_LEVEL_MONITORING_DELTA_TIME":
                        {
                            readBleValue(_bleParamsByCode[code], (ushort)(int)properties.Properties[code].Value,
                                out double? delta);
                            if (delta > 0)
                            {
                                SwitchState = 0;
                                AlarmDelay = delta;
                            }
                        }
                        break;
                    case "LOW_LOGIC_LEVEL_MONITORING_DELTA_TIME":
                        {
                            readBleValue(_bleParamsByCode[code], (ushort)(int)properties.Properties[code].Value,
                                out double? delta);
                            if (delta > 0)
                            {
                                SwitchState = 1;
                                AlarmDelay = delta;
                            }
                        }
                        break;
                    case "TIME_TO_WAIT_BEFORE_START_MONITORING":
                        readBleValue(_bleParamsByCode[code], (ushort)(int)properties.Properties[code].Value,
                            out _startupTime);
                        OnPropertyChanged(nameof(StartupTime));
                        break;
                }
    }

    /// <summary>
    /// Builds the BLE write map keyed by bleCode and adds only the meanings the device exposes. A
    /// non-zero or null state puts the delay on LOW, while state 0 puts it on HIGH. For example,
    /// state 1 with delay 10 gives LOW=10 and HIGH=0. StartupTime must be set whenever its
    /// parameter exists, because .Value throws on null.
    /// </summary>
    protected override IDictionary<int, KeyValuePair<DataType, object>> FormatBleProperties()
    {
        var props = new Dictionary<int, KeyValuePair<DataType, object>>();
        if (_bleParamsByMeaning.ContainsKey("LOW_LOGIC_LEVEL_MONITORING_DELTA_TIME"))
            props.Add(_bleParamsByMeaning["LOW_LOGIC_LEVEL_MONITORING_DELTA_TIME"].bleCode,
                formatBleProperty(_bleParamsByMeaning["LOW_LOGIC_LEVEL_MONITORING_DELTA_TIME"],
                    SwitchState != 0 ? (_alarmDelay ?? 0) : 0));
        if (_bleParamsByMeaning.ContainsKey("TIME_TO_WAIT_BEFORE_START_MONITORING"))
            props.Add(_bleParamsByMeaning["TIME_TO_WAIT_BEFORE_START_MONITORING"].bleCode,
                formatBleProperty(_bleParamsByMeaning["TIME_TO_WAIT_BEFORE_START_MONITORING"], _startupTime.Value));
        if (_bleParamsByMeaning.ContainsKey("HIGH_LOGIC_LEVEL_MONITORING_DELTA_TIME"))
            props.Add(_bleParamsByMeaning["HIGH_LOGIC_LEVEL_MONITORING_DELTA_TIME"].bleCode,
                formatBleProperty(_bleParamsByMeaning["HIGH_LOGIC_LEVEL_MONITORING_DELTA_TIME"],
                    SwitchState == 0 ? (_alarmDelay ?? 0) : 0));
        return props;
    }

    public string AlarmDelayText => TranslationHelper.Translate("generic_alarm_delay_all_caps") + " (" + TranslationHelper.Translate("generic_seconds") + ")";
    public string StartupDelayText => TranslationHelper.Translate("generic_start_up_delay_all_caps") + " (" + TranslationHelper.Translate("generic_minutes") + ")";

    /// <summary>
    /// Active alarms use the translated template with three arguments: the state word, AlarmDelay
    /// and StartupTime. State 1 takes the "closed" word, and every other state takes "opened".
    /// Inactive alarms return a fixed English text.
    /// </summary>
    public override string RaiseConditions
    {
        get
        {
            if (Active)
                return String.Format(TranslationHelper.Translate("switch_configuration_preview_text"), isOpenMode() ? TranslationHelper.Translate("generic_closed") : TranslationHelper.Translate("generic_opened"), AlarmDelay, StartupTime);

            return "Alarms are disabled";
        }
    }

    /// <summary>
    /// True only for state 1. Both 0 and null count as not open.
    /// </summary>
    private bool isOpenMode()
    {
        return SwitchState == 1;
    }


    /// <summary>
    /// When the base logic judges the current startup time to be a disabled value, it is replaced
    /// with the default from GetParamDefaultValue(true). If that default equals the current value,
    /// the false variant is used instead, so activating always moves the value. The setter is used,
    /// so the preview refreshes.
    /// </summary>
    protected override void OnActive()
    {
        base.OnActive();

        if (IsParamConditionDisabled(("TIME_TO_WAIT_BEFORE_START_MONITORING"), _startupTime))
        {
            var val = GetParamDefaultValue(("TIME_TO_WAIT_BEFORE_START_MONITORING"), true);

            if (val == _startupTime)
                val = GetParamDefaultValue(("TIME_TO_WAIT_BEFORE_START_MONITORING"), false);

            StartupTime = val;
        }
    }
    
    protected override void OnDisable()
    {
        base.OnDisable();
        // Assigned through the property so RaiseConditions is also notified.
        StartupTime = GetParamDeactivationValue("TIME_TO_WAIT_BEFORE_START_MONITORING");

    }
    
    /// <summary>
    /// Compares the stored activation with the current Active flag. Turning the alarm off removes
    /// the target guid, turning it on appends the source guid at "/-", and no change adds neither
    /// operation. The startup time and both deltas are always replaced.
    /// </summary>
    protected override JsonPatch GetPatch()
    {
        var patches = new JsonPatch();

        if (_alarmConfig.Active)
        {
            if (!Active) patches.list.Add(new JsonPatchValue(JsonPatchValue.OpType.REMOVE, "/alarms/active/" + _alarmConfig.TargetAlarmType.guid, ""));
        }
        else
        {
            if (Active) patches.list.Add(new JsonPatchValue(JsonPatchValue.OpType.ADD, "/alarms/active/-", _alarmConfig.SourceAlarmTypeGuid));
        }

        patches.list.Add(new JsonPatchValue(JsonPatchValue.OpType.REPLACE, "/alarms/params/TIME_TO_WAIT_BEFORE_START_MONITORING", _startupTime));
        // Matches FormatBleProperties: state 0 puts the delay on HIGH, and any other state, null
        // included, puts it on LOW, with 0 on the other parameter.
        if (SwitchState == 0)
        {
            patches.list.Add(new JsonPatchValue(JsonPatchValue.OpType.REPLACE, "/alarms/params/LOW_LOGIC_LEVEL_MONITORING_DELTA_TIME", 0));
            patches.list.Add(new JsonPatchValue(JsonPatchValue.OpType.REPLACE, "/alarms/params/HIGH_LOGIC_LEVEL_MONITORING_DELTA_TIME", _alarmDelay));
        } else
        {
            patches.list.Add(new JsonPatchValue(JsonPatchValue.OpType.REPLACE, "/alarms/params/LOW_LOGIC_LEVEL_MONITORING_DELTA_TIME", _alarmDelay));
            patches.list.Add(new JsonPatchValue(JsonPatchValue.OpType.REPLACE, "/alarms/params/HIGH_LOGIC_LEVEL_MONITORING_DELTA_TIME", 0));
        }

        return patches;
    }

    /// <summary>
    /// When backbone parameters are loaded, the result depends only on the startup-time check, and
    /// the alarm delay is not checked here. Without those parameters, Error is cleared and
    /// validation passes.
    /// </summary>
    protected override bool validate()
    {
        if (_backboneParam != null && _backboneParam.Count > 0)
            return IsMonitoringTimeValid(_backboneParam);

        Error = null;
        return true;
    }

    private bool IsMonitoringTimeValid(Dictionary<string, ConfigurationBackboneAlarmParam> pParams)
    {
        // The translated startup label is passed to IsParamValid along with the parameter name and
        // current value.
        return IsParamValid(pParams, "TIME_TO_WAIT_BEFORE_START_MONITORING", _startupTime, TranslationHelper.Translate("generic_start_up_delay_all_caps"));
    }
}
