using System.Runtime.Serialization;

namespace Telneria.Models.Api.EquipmentModels {
    /// <summary>
    /// Pairs equipment with its news. The properties have no DataMember, so a data contract
    /// serializer skips them, while Json.NET still serializes them.
    /// </summary>
    [DataContract]
    public class EquipmentWithNews {
        public EquipmentWithNews(Equipment equipment, EquipmentNews equipmentNews) {
            this.equipment = equipment;
            this.equipmentNews = equipmentNews;
        }

        public EquipmentWithNews() {
        }

        public Equipment equipment {
            get;
            set;
        }

        public EquipmentNews equipmentNews {
            get;
            set;
        }
    }
}
