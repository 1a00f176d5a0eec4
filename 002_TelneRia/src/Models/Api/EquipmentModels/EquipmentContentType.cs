/*
 * Data contract for a content type exchanged with the API: GUID, name, image reference and minimum
 * and maximum temperature, each a plain serialized property with no logic of its own.
 */
using System.Runtime.Serialization;

namespace Telneria.Models.Api.EquipmentModels {
    [DataContract]
    public class EquipmentContentType {
        [DataMember]
        public string guid {
            get;
            set;
        }
        [DataMember]
        public string image {
            get;
            set;
        }
        [DataMember]
        public double maxTemperature {
            get;
            set;
        }
        [DataMember]
        public double minTemperature {
            get;
            set;
        }
        [DataMember]
        public string name {
            get;
            set;
        }
    }
}
