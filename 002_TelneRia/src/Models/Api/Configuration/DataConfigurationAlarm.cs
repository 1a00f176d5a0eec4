/*
 * Serializable active alarm of a data configuration: an alarm type and its BLE code, which
 * Configuration and DataConfigurationAlarms compare by string equality.
 */
using System.Runtime.Serialization;
using Telneria.ViewModels;

namespace Telneria.Models.Api.Configuration {
    [DataContract]
    public class DataConfigurationAlarm {

        public DataConfigurationAlarm(string _bleCode, string _alarmType) {
            bleCode = _bleCode;
            alarmType = _alarmType;
        }

        [DataMember]
        public string alarmType { get; set; }
        [DataMember]
        public string bleCode { get; set; }
    }
}
