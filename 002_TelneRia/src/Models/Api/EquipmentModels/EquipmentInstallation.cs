/*
 * Data contract for one installation of equipment at a plant: the equipment core, an installation
 * GUID, the plant, and installation and removal dates. The dates are kept as strings, so no
 * parsing or time-zone handling happens here. Equipment.HaversineDistance reaches
 * plant.location.geoPosition through this object, so plant must be set for that getter.
 */
using System.Runtime.Serialization;
using Telneria.Models.Api.DeviceModels;
using Telneria.Models.Api.Plants;

namespace Telneria.Models.Api.EquipmentModels {
    [DataContract]
    public class EquipmentInstallation {
        public EquipmentInstallation(EquipmentCore core, string guid, string installationDate, PlantCore plant, string removalDate) {
            this.core = core;
            this.guid = guid;
            this.installationDate = installationDate;
            this.plant = plant;
            this.removalDate = removalDate;
        }

        public EquipmentInstallation() {
        }

        [DataMember]
        public EquipmentCore core {
            get;
            set;
        }

        [DataMember]
        public string guid {
            get;
            set;
        }

        [DataMember]
        public string installationDate {
            get;
            set;
        }

        [DataMember]
        public PlantCore plant {
            get;
            set;
        }

        [DataMember]
        public string removalDate {
            get;
            set;
        }
    }
}
