/*
 * Serializable binding of a data source and acquisition to a diagnostic type on a target
 * equipment, carrying its configured alarms and BLE diagnostic slot. It sorts by data source
 * position, turns its active alarms into entries tagged with the diagnostic type, and builds the
 * BLE diagnostic configuration from its BLE type, its position and the acquisition's BLE unit.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Telneria.ViewModels;

namespace Telneria.Models.Api.Configuration {
    [DataContract]
    public class DataConfiguration : IComparable {

        [DataMember]
        public int bleDiagnosticPosition { get; set; }

        [DataMember]
        public DataConfigurationAlarms alarms { get; set; }

        [DataMember]
        public DiagnosticType bleDiagnosticType { get; set; }

        [DataMember]
        public DataAcquisition dataAcquisitions { get; set; }

        [DataMember]
        public DataSource dataSource { get; set; }

        [DataMember]
        public DiagnosticType diagnosticType { get; set; }
        
        [DataMember]
        public string targetEquipmentGuid { get; set; }

        /// <summary>
        /// Sorts by data source position. When only the other entry has no position, this one sorts
        /// first; when only this one lacks a position, it sorts after; when neither has one, they
        /// are equal. Throws if the argument is
        /// not a DataConfiguration.
        /// </summary>
        public int CompareTo(object compare)
        {
            // The as-cast yields null for other types, so the throw is a NullReferenceException. A
            // null dataSource on either side also throws.
            var compareDataSource = (compare as DataConfiguration).dataSource.position;

            if (!compareDataSource.HasValue)
            {
                return dataSource.position.HasValue ? -1 : 0;
            }                
            else if (!dataSource.position.HasValue)
            {
                return 1; // This position comes after compare
            }
            else if (compareDataSource.Value == dataSource.position.Value)
            {
                return 0;
            }
            else if (dataSource.position > compareDataSource)
            {
                return 1;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Returns an empty list, not null, when alarms or its active list is missing; otherwise
        /// one entry per active alarm, each paired with diagnosticType rather than
        /// bleDiagnosticType.
        /// </summary>
        public List<DiagnosticDataConfigurationAlarm> getBleAlarmTypes() {
            if (alarms ==  null) {
                return new List<DiagnosticDataConfigurationAlarm>();
            }

            List<DiagnosticDataConfigurationAlarm> alarmTypes = new List<DiagnosticDataConfigurationAlarm>();
            if (alarms.active != null)
            {
                for (int i = 0; i < alarms.active.Count; i++) {
                    alarmTypes.Add(new DiagnosticDataConfigurationAlarm(diagnosticType, alarms.active[i]));
                }
            }

            return alarmTypes;
        }

        public BleDiagnosticConfiguration GetBleDiagnosticConfiguration()
        {
            // dataAcquisitions must be non-null because its BLE unit is read; diagnosticType is
            // passed alongside bleDiagnosticType.
            return new BleDiagnosticConfiguration(bleDiagnosticType, bleDiagnosticPosition, dataAcquisitions.bleUnitOfMeasure, diagnosticType);
        }
    }
}
