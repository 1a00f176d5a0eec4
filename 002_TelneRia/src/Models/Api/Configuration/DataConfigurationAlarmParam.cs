/*
 * Serializable alarm parameter as set on a data configuration, with the same descriptive and BLE
 * fields as the backbone definition plus a concrete value and updatingFrom and validFrom strings.
 */
using System.Runtime.Serialization;
using Telneria.ViewModels;

namespace Telneria.Models.Api.Configuration {
    [DataContract]
    public class DataConfigurationAlarmParam {

        [DataMember]
        public string description { get; set; }

        [DataMember]
        public string meaning { get; set; }

        [DataMember]
        public string unitOfMeasure { get; set; }

        /// <summary>
        /// Not nullable, unlike the backbone's default and deactivation values; its default is 0.
        /// </summary>
        [DataMember]
        public double value { get; set; }

        [DataMember]
        public int bleCode { get; set; }
        [DataMember]
        public string bleUnitOfMeasure { get; set; }
        [DataMember]
        public string bleType { get; set; }
        [DataMember]
        public string updatingFrom { get; set; }
        [DataMember]
        public string validFrom { get; set; }
    }
}
