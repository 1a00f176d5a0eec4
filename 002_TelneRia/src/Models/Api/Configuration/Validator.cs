/*
 * Serializable constraints for an alarm parameter value: allowed values as strings and optional
 * minimum and maximum bounds.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Telneria.Models.Api.Configuration {
    [DataContract]
    public class Validator {
        [DataMember]
        public List<string> allowedValues { get; set; }

        [DataMember]
        public double? maxValue { get; set; }

        [DataMember]
        public double? minValue { get; set; }
    }
}
