/*
 * Serializable record of a telemetry device installed on an equipment, with the installation's
 * GUID and its installation and removal dates kept as strings.
 */
using Telneria.Models.Api.EquipmentModels;
using System.Runtime.Serialization;

namespace Telneria.Models.Api.DeviceModels {
    [DataContract]
    public class TelemetryDeviceInstallation {
        /// <summary>
        /// Copies every field as given. The dates are not parsed, so they are stored in whatever
        /// format the caller passes.
        /// </summary>
        public TelemetryDeviceInstallation(TelemetryDeviceCore device, EquipmentCore equipment, string guid, string installationDate, string removalDate) {
            this.device = device;
            this.equipment = equipment;
            this.guid = guid;
            this.installationDate = installationDate;
            this.removalDate = removalDate;
        }
        public TelemetryDeviceInstallation()
        {

        }

        [DataMember]
        public TelemetryDeviceCore device { get; set; }

        [DataMember]
        public EquipmentCore equipment { get; set; }

        [DataMember]
        public string guid { get; set; }

        [DataMember]
        public string installationDate { get; set; }

        [DataMember]
        public string removalDate { get; set; }
    }
}
