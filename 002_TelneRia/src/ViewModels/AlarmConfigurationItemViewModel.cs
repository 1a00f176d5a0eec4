/*
 * Wraps one alarm configuration, with its auxiliary alarm configuration and Bluetooth device, as a
 * list item. It derives an icon name from whether the alarm's parameters view model is active, a
 * source label from the data source and diagnostic type names, and a translated name for
 * temperature-range, switch and door alarm types. OnEdit passes the auxiliary configuration and
 * Bluetooth device to that parameters view model and navigates to the AlarmParameters page with
 * it.
 */
using Telneria.Helpers;
using Telneria.Models;
using Telneria.Models.Api;
using Telneria.Models.Api.DeviceModels;
using Telneria.Pages.Equipment.Settings.Alarms;
using Telneria.Services.Data.RestApi;
using Telneria.ViewModels.AlarmsConfiguration;
using TelemetryDeviceDataConfiguration = Telneria.Models.Api.Configuration.DataConfiguration;

namespace Telneria.ViewModels
{
    public class AlarmConfigurationItemViewModel : BaseViewModel
    {
        readonly AlarmConfig AlarmConfig;
        readonly AlarmConfig AuxiliaryAlarmConfig;

        readonly Bluetooth.BleDevice BleDevice;
        string DeviceGuid;
        string EquipmentGuid;

        public AlarmConfigurationItemViewModel(Bluetooth.BleDevice bleDevice, string deviceGuid, string equipmentGuid, AlarmConfig alarmConfig, AlarmConfig auxiliaryAlarm)
        {
            BleDevice = bleDevice;

            DeviceGuid = deviceGuid;
            EquipmentGuid = equipmentGuid;

            AlarmConfig = alarmConfig;
            AuxiliaryAlarmConfig = auxiliaryAlarm;
        }

        public string Image
        {
            // GetAlarmParametersSettingsViewModel is called on every read; a null result or an
            // inactive one both give "alarm_off".
            get => AlarmConfig.GetAlarmParametersSettingsViewModel()?.Active == true ? "alarm_on" : "alarm_off";
        }

        public string DataSource {
            // Yields text such as "Probe 1: Temperature" from the two name fields joined by a
            // colon.
            get => AlarmConfig.DataSource.name + ": " + AlarmConfig.DiagnosticType.name;
        }

        public string AlarmName { 
            get
            {
                if (AlarmConfig.SourceAlarmTypeGuid == AlarmType.TEMPERATURE_PROBE_OUT_OF_RANGE)
                    return TranslationHelper.Translate("generic_temperature_out_of_renge");

                if (AlarmConfig.SourceAlarmTypeGuid == AlarmType.SWITCH_OPEN_FOR_LONG_TIME || 
                    AlarmConfig.SourceAlarmTypeGuid == AlarmType.DOOR_OPEN_FOR_LONG_TIME)
                    return TranslationHelper.Translate("generic_switch");

                // Returns null for any alarm type other than the three checked above.
                return null;
            }
        }

        internal void OnEdit()
        {
            // Nothing happens when the configuration yields no parameters view model.
            var alarmConfiguration = AlarmConfig.GetAlarmParametersSettingsViewModel();

            if (alarmConfiguration == null)
                return;
            // Both fields are set before navigation so the page receives a view model that already
            // carries them.
            alarmConfiguration.AuxiliaryAlarmConfig = AuxiliaryAlarmConfig;
            alarmConfiguration.BleDevice = BleDevice;

            App.NavigationService.NavigateAsync(new AlarmParameters(alarmConfiguration), true);
        }
    }
}
