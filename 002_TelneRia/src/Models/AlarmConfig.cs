using Telneria.Helpers;
using Telneria.Models.Api;
using Telneria.Models.Api.Configuration;
using Telneria.ViewModels.AlarmsConfiguration;

namespace Telneria.Models
{
    /// <summary>
    /// One configurable alarm of a telemetry device: the diagnostic and data source it watches, the
    /// alarm type it raises, its parameters (as configured and as the backbone allows them) and
    /// whether it is shown and active.
    /// </summary>
    public class AlarmConfig
    {
        private AlarmParametersSettingsViewModel _settingsViewModel;

        public AlarmConfig(string telemetryDeviceGuid,
                           DiagnosticType diagnosticType,
                           DataSource dataSource,
                           DataAcquisition dataAcquisitions,
                           string sourceAlarmTypeGuid,
                           AlarmType targetAlarmType,
                           AlarmParams @params,
                           bool visible,
                           bool active)
        {
            TelemetryDeviceGuid = telemetryDeviceGuid;
            DiagnosticType = diagnosticType;
            DataSource = dataSource;
            DataAcquisitions = dataAcquisitions;
            SourceAlarmTypeGuid = sourceAlarmTypeGuid;
            TargetAlarmType = targetAlarmType;
            Params = @params;
            Visible = visible;
            Active = active;
        }

        public string TelemetryDeviceGuid { get; }

        public DiagnosticType DiagnosticType { get; }

        public DataSource DataSource { get; }

        public DataAcquisition DataAcquisitions { get; }

        /// <summary>
        /// The guid of the alarm type as the backbone names it (e.g. AlarmType.TEMPERATURE_PROBE_OUT_OF_RANGE).
        /// </summary>
        public string SourceAlarmTypeGuid { get; }

        /// <summary>
        /// The alarm type the device raises; null when the alarm types list does not hold it.
        /// </summary>
        public AlarmType TargetAlarmType { get; }

        public AlarmParams Params { get; }

        public bool Visible { get; }

        public bool Active { get; set; }

        public bool IsTemperature => SourceAlarmTypeGuid == AlarmType.TEMPERATURE_PROBE_OUT_OF_RANGE;

        public bool IsSwitch => SourceAlarmTypeGuid == AlarmType.SWITCH_OPEN_FOR_LONG_TIME
                                || SourceAlarmTypeGuid == AlarmType.DOOR_OPEN_FOR_LONG_TIME;

        /// <summary>
        /// The view model that edits this alarm's parameters, made once: temperature thresholds
        /// for a probe out of range, an open time for a door or switch, and null for any other
        /// alarm.
        /// </summary>
        public AlarmParametersSettingsViewModel GetAlarmParametersSettingsViewModel()
        {
            if (_settingsViewModel == null)
            {
                if (IsTemperature)
                {
                    _settingsViewModel = new TemperatureProveAlarmParametersSettingsViewModel(this);
                }
                else if (IsSwitch)
                {
                    _settingsViewModel = new SwitchAlarmParametersSettingsViewModel(this);
                }
            }

            return _settingsViewModel;
        }
    }
}
