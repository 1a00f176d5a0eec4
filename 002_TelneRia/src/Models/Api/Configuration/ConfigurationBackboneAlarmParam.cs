/*
 * Serializable definition of one configurable alarm parameter from the backbone: meaning, display
 * and BLE units, BLE code and type, optional default and deactivation values, and a validator.
 */
using System.Runtime.Serialization;
using Telneria.ViewModels;

namespace Telneria.Models.Api.Configuration {
    [DataContract]
    public class ConfigurationBackboneAlarmParam {

        [DataMember]
        public double? deactivationValue { get; set; }

        [DataMember]
        public double? defaultValue { get; set; }

        [DataMember]
        public string description { get; set; }

        [DataMember]
        public string meaning { get; set; }

        [DataMember]
        public string unitOfMeasure { get; set; }

        /// <summary>
        /// Numeric here, while alarm BLE codes elsewhere are strings.
        /// </summary>
        [DataMember]
        public int bleCode { get; set; }
        [DataMember]
        public string bleUnitOfMeasure { get; set; }
        [DataMember]
        public string bleType { get; set; }
        [DataMember]
        public Validator validator { get; set; }
    }
}
