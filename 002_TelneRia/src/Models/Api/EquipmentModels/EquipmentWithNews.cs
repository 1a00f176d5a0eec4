using System.Runtime.Serialization;

namespace Telneria.Models.Api.EquipmentModels {
    /// <summary>
    /// Pairs equipment with its news. The properties carry DataMember, so both a data contract
    /// serializer and Json.NET serialize them.
    /// </summary>
    [DataContract]
    public class EquipmentWithNews {
        public EquipmentWithNews(Equipment equipment, EquipmentNews equipmentNews) {
            this.equipment = equipment;
            this.equipmentNews = equipmentNews;
        }

        public EquipmentWithNews() {
        }

        [DataMember]
        public Equipment equipment {
            get;
            set;
        }

        [DataMember]
        public EquipmentNews equipmentNews {
            get;
            set;
        }
    }
}
