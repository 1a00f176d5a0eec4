/*
 * Deserialized catalogue of data sources, acquisitions, device structure and configurable alarm
 * groups, with two linear lookups that each return the first match or null.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Telneria.ViewModels;

namespace Telneria.Models.Api.Configuration {
    [DataContract]
    public class ConfigurationBackbone {
        [DataMember] public List<DataSource> dataSources { get; set; }
        [DataMember] public List<DataAcquisition> dataAcquisitions { get; set; }
        [DataMember] public Dictionary<string, List<string>> sourceAcquisitions { get; set; }
        [DataMember] public DeviceStructure deviceStructure { get; set; }
        [DataMember] public List<ConfigurationBackboneAlarms> configurableAlarms { get; set; }

        /// <summary>
        /// Matches a group only when both its data source and acquisition GUIDs equal those of the
        /// given objects; both arguments must be non-null.
        /// </summary>
        internal ConfigurationBackboneAlarms getConfigurableAlarmsBySourceAcquisition(DataSource dataSource, DataAcquisition dataAcquisition)
        {
            foreach (var configbackboneAlarm in configurableAlarms)
            {
                if (configbackboneAlarm.dataSource == dataSource.guid && configbackboneAlarm.dataAcquisition == dataAcquisition.guid)
                {
                    return configbackboneAlarm;
                }
            }

            return null;
        }

        internal DataSource GetDataSource(string dataSource)
        {
            foreach (DataSource source in dataSources)
            {
                // Calls Equals on each source's guid, so a source with a null guid throws instead
                // of being skipped.
                if (source.guid.Equals(dataSource)) return source;
            }

            return null;
        }
    }
}
