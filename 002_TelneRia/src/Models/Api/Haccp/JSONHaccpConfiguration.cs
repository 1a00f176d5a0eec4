/*
 * Data contract for a HACCP configuration read from the API: the equipment as an Href and as a
 * GUID, the configuration GUID, product category, minimum and maximum temperature, and the target
 * and defrost diagnostic types.
 */
using Telneria.Models.Api.EquipmentModels;
using System;
using System.Runtime.Serialization;

namespace Telneria.Models.Api.Haccp
{
    [DataContract]
    public class JSONHaccpConfiguration
    {
        [DataMember]
        public DiagnosticType defrostDiagnosticType { get; set; }

        [DataMember]
        public Href equipment { get; set; }

        [DataMember]
        public String equipmentGuid { get; set; }

        [DataMember]
        public String haccpConfigurationGuid { get; set; }

        [DataMember]
        public ProductCategory productCategory { get; set; }

        [DataMember]
        public double minTemperature { get; set; }

        [DataMember]
        public double maxTemperature { get; set; }

        [DataMember]
        public DiagnosticType targetDiagnosticType { get; set; }
    }
}
