/*
 * Deserialized configuration response whose dataConfiguration list is searched by data source
 * GUID, by diagnostic type plus equipment, or by equipment alone. Index lookups return the
 * position of the first match or -1, and object lookups return the first match or null. Every
 * search walks the list in order, so when duplicates exist the earliest entry wins.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Telneria.DataStructures;
using Telneria.ViewModels;
using Xamarin.Forms;

namespace Telneria.Models.Api.Configuration {
    [DataContract]
    public class Configuration {
        [DataMember]
        public int code { get; set; }

        [DataMember]
        public string from { get; set; }

        [DataMember]
        public List<DataConfiguration> dataConfiguration { get; set; }

        /// <summary>
        /// Every entry must have a dataSource, otherwise dereferencing it throws before any later
        /// entry is checked.
        /// </summary>
        public int GetConfiguredSourceIndex(string dataSourceGuid)
        {
            foreach(DataConfiguration dataStream in dataConfiguration)
            {

                // IndexOf locates the matched element again to give its position; a match at the
                // third entry returns 2.
                if (dataStream.dataSource.guid == dataSourceGuid) return dataConfiguration.IndexOf(dataStream);
            }

            return -1;
        }

        public DataConfiguration GetDataConfiguration(string dataSourceGuid)
        {
            foreach (DataConfiguration dataStream in dataConfiguration)
            {

                if (dataStream.dataSource.guid == dataSourceGuid) return dataStream;
            }

            return null;
        }

        /// <summary>
        /// Returns an index, not a bool: the position of the first entry with both the given
        /// diagnostic type GUID and target equipment GUID, or -1 when none matches.
        /// </summary>
        public int IsDiagnosticConfigured(string diagnosticTypeGuid, string equipmentGuid)
        {
            foreach (DataConfiguration dataStream in dataConfiguration)
            {
                if (dataStream.diagnosticType.guid == diagnosticTypeGuid && dataStream.targetEquipmentGuid == equipmentGuid) return dataConfiguration.IndexOf(dataStream);
            }

            return -1;
        }

        /// <summary>
        /// Return a set of all GUIDs of equipments matching the defined Data Configurations
        /// </summary>
        public HashSet<string> GetEquipmentGuids()
        {
            // A set, so equipment shared by several configurations appears once; a null target
            // GUID is kept as a single null element.
            HashSet<string> resultingSet = new HashSet<string>();
            foreach (DataConfiguration dataConfiguration in this.dataConfiguration)
            {
                resultingSet.Add(dataConfiguration.targetEquipmentGuid);
            }

            return resultingSet;
        }

        /// <summary>
        /// Flattens the active alarms of every configuration for the equipment and returns the
        /// diagnostic type and alarm of the first one whose BLE code matches, or null when none
        /// does. Matching configurations need non-null alarms and active lists.
        /// </summary>
        public Pair<DiagnosticType, DataConfigurationAlarm> getDiagnosticTypeAndDataConfigurationAlarmFromBleCode(string equipmentGuid, string bleCode)
        {
            var match = from dataStream in dataConfiguration
                        where dataStream.targetEquipmentGuid == equipmentGuid
                        let dg = dataStream.diagnosticType
                        from alarm in dataStream.alarms.active
                        where alarm.bleCode == bleCode
                        select new Pair<DiagnosticType, DataConfigurationAlarm>(dg, alarm);
            var result = match.FirstOrDefault(); // get first match or null if empty
            return result;
        }
        /// <summary>
        /// Collects configurations targeting the equipment in list order; returns an empty list,
        /// not null, when none match.
        /// </summary>
        public List<DataConfiguration> getDataConfigurationsOfEquipment(string equipmentGuid)
        {
            LinkedList<DataConfiguration> l = new LinkedList<DataConfiguration>();
            for (int i = 0; i < dataConfiguration.Count; i++)
            {
                DataConfiguration dc = dataConfiguration[i];
                if (dc.targetEquipmentGuid == equipmentGuid)
                {
                    l.AddLast(dc);
                }
            }
            return l.ToList<DataConfiguration>();
        }
    }
}
