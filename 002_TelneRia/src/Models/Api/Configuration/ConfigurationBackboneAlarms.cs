/*
 * Groups the backbone's alarms and alarm parameters for one data source and acquisition pair, both
 * given as GUID strings that ConfigurationBackbone compares against.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Telneria.Models.Api.Configuration {
    [DataContract]
    public class ConfigurationBackboneAlarms {

        [DataMember]
        public List<ConfigurationBackboneAlarm> alarms { get; set; }
        [DataMember]
        public string dataAcquisition { get; set; }
        [DataMember]
        public string dataSource { get; set; }
        [DataMember]
        public List<ConfigurationBackboneAlarmParam> parameters { get; set; }
    }
}
