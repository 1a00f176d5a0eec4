/*
 * Builds alarm configurations for one telemetry device by looking up, in the
 * ConfigurationBackbone, the configurable alarms that match each data configuration's source and
 * acquisitions. The device guid, backbone and alarm type list passed to the constructor are shared
 * by both builders. getAlarms makes one AlarmConfig per backbone alarm for every data
 * configuration. getAlarm handles a single data configuration and keeps only three source alarm
 * types. Each config gets its target type from FindAlarmType, merges local and backbone
 * parameters, and takes its visible and active flags from isAlarmTypeVisible and
 * isAlarmTypeActive.
 */
using System.Collections.Generic;
using Telneria.Models;
using Telneria.Models.Api;
using Telneria.Models.Api.Configuration;

namespace Telneria.Helpers
{
    public class AlarmConfigurationHelper
    {
        private readonly ConfigurationBackbone _backbone;
        private readonly SimpleList<AlarmType> _alarmTypes = new SimpleList<AlarmType>();
        private readonly string _telemetryDeviceGuid;

        public AlarmConfigurationHelper(string telemetryDeviceGuid, ConfigurationBackbone backbone, SimpleList<AlarmType> alarmTypes)
        {
            _backbone = backbone;
            _alarmTypes = alarmTypes;
            _telemetryDeviceGuid = telemetryDeviceGuid;
        }

        // In this .getAlarms method, we're producing a list of alarm configurations
        // We'll simply loop through all data configurations - a data configuration is a container of relevant data, a source and its typing
        // and use that data to search for their relevant alarm configurations in the Configuration Backbone.
        internal LinkedList<AlarmConfig> getAlarms(List<DataConfiguration> dataConfigurations)
        {
            var alarmConfigs = new LinkedList<AlarmConfig>();

            foreach (var dataConfiguration in dataConfigurations)
            {
                var configBackboneAlarms = _backbone.getConfigurableAlarmsBySourceAcquisition(dataConfiguration.dataSource,
                                                                         dataConfiguration.dataAcquisitions);

                // A null lookup means the backbone has no alarms for this source and acquisition
                // pair, so that configuration adds nothing; the returned list may be empty but is
                // never null.
                if (configBackboneAlarms != null)
                {
                    foreach (var configBackboneDataAlarm in configBackboneAlarms.alarms) //populate individual data alarms within the diag source alarm
                    {
                        // The active flag comes from the data configuration's own active list,
                        // matched on the target type, not from the backbone.
                        var isAlarmTypeActive = this.isAlarmTypeActive(dataConfiguration, configBackboneDataAlarm.alarmTargetType);

                        // Visible needs both a source type other than TEMPERATURE_PROBE_FAILURE
                        // and at least one local parameter: a probe-failure alarm with 3 params
                        // gives false, and any other type with 0 params also gives false.
                        var alarmConfig = new AlarmConfig(_telemetryDeviceGuid, // carrier
                                                          dataConfiguration.diagnosticType,
                                                          dataConfiguration.dataSource,
                                                          dataConfiguration.dataAcquisitions,
                                                          configBackboneDataAlarm.alarmSourceType,
                                                          FindAlarmType(configBackboneDataAlarm.alarmTargetType, _alarmTypes),
                                                          new AlarmParams(dataConfiguration.alarms.@params,
                                                                           configBackboneAlarms.parameters),
                                                          (isAlarmTypeVisible(configBackboneDataAlarm.alarmSourceType) && dataConfiguration.alarms.@params.Count > 0),
                                                          isAlarmTypeActive
                                                          );
                        // Result order follows the input data configurations, then the backbone's
                        // alarm order within each.
                        alarmConfigs.AddLast(alarmConfig);
                    }
                }
            }
            return alarmConfigs;
        }

        /// <summary>
        /// Returns null when the backbone has no match or no entry has one of the three source
        /// types below; when several entries match, each overwrites the previous, so the last one
        /// is returned.
        /// </summary>
        internal AlarmConfig getAlarm(DataConfiguration dc)
        {
            var configBackboneAlarms = _backbone.getConfigurableAlarmsBySourceAcquisition(dc.dataSource, dc.dataAcquisitions);

            if (configBackboneAlarms == null) { return null; }

            AlarmConfig alarmConfig = null;

            foreach (var configBackboneDataAlarm in configBackboneAlarms.alarms) //populate individual data alarms within the diag source alarm
            {
                if (configBackboneDataAlarm.alarmSourceType == AlarmType.TEMPERATURE_PROBE_OUT_OF_RANGE ||
                       configBackboneDataAlarm.alarmSourceType == AlarmType.SWITCH_OPEN_FOR_LONG_TIME ||
                       configBackboneDataAlarm.alarmSourceType == AlarmType.DOOR_OPEN_FOR_LONG_TIME)
                {
                    var isAlarmTypeActive = this.isAlarmTypeActive(dc, configBackboneDataAlarm.alarmTargetType);

                    alarmConfig = new AlarmConfig(_telemetryDeviceGuid, // carrier
                                                  dc.diagnosticType,
                                                  dc.dataSource,
                                                  dc.dataAcquisitions,
                                                  configBackboneDataAlarm.alarmSourceType,
                                                  FindAlarmType(configBackboneDataAlarm.alarmTargetType, _alarmTypes),
                                                  new AlarmParams(dc.alarms.@params,
                                                                   configBackboneAlarms.parameters),
                                                  (isAlarmTypeVisible(configBackboneDataAlarm.alarmSourceType) && dc.alarms.@params.Count > 0),
                                                  isAlarmTypeActive
                                                  );
                }

            }
            return alarmConfig;
        }

        /// <summary>
        /// Linear scan with an exact, case-sensitive string match; true on the first hit, false if
        /// the active list has no entry for this type.
        /// </summary>
        public bool isAlarmTypeActive(DataConfiguration dataConfiguration, string alarmTargetType)
        {
            foreach (var active in dataConfiguration.alarms.active)
            {
                if (active.alarmType == alarmTargetType)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Only TEMPERATURE_PROBE_FAILURE is hidden; every other source type, including an unknown
        /// or null one, counts as visible.
        /// </summary>
        private bool isAlarmTypeVisible(string sourceAlarmTypeGuid)
        {
            var amt = sourceAlarmTypeGuid;
            if (amt != AlarmType.TEMPERATURE_PROBE_FAILURE)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the first entry whose guid matches, or null when none does; callers pass that
        /// null straight into AlarmConfig.
        /// </summary>
        public static AlarmType FindAlarmType(string alarmTypeGuid, SimpleList<AlarmType> alarmTypes)
        {
            foreach (var at in alarmTypes.list)
            {
                if (at.guid == alarmTypeGuid)
                {
                    return at;
                }
            }
            return null;
        }
    }
}
