/*
 * Serializable backbone alarm entry holding its source type, target type and BLE code as strings,
 * with a parameterless constructor.
 */
using System.Runtime.Serialization;
using Telneria.ViewModels;

namespace Telneria.Models.Api.Configuration {
    [DataContract]
    public class ConfigurationBackboneAlarm {

        [DataMember]
        public string alarmSourceType { get; set; }
        [DataMember]
        public string alarmTargetType { get; set; }
        [DataMember]
        public string bleCode { get; set; }

        public ConfigurationBackboneAlarm() {
        }
    }
}
