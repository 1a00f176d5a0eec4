/*
 * Serializable set of GUIDs for a new configuration, naming the source, acquisition and diagnostic
 * type to bind to a target equipment, plus a custom diagnostic type name.
 */
using System.Runtime.Serialization;

namespace Telneria.Models.Api.Configuration {
    [DataContract]
    public class NewConfiguration {


        [DataMember]
        public string acquisitionGuid { get; set; }
        [DataMember]
        public string diagnosticTypeCustomName { get; set; }
        [DataMember]
        public string diagnosticTypeGuid { get; set; }
        [DataMember]
        public string sourceGuid { get; set; }
        [DataMember]
        public string targetEquipmentGuid { get; set; }
    }
}
