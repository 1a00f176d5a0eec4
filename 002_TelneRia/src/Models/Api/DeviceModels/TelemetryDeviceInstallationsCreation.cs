using System.Runtime.Serialization;

namespace Telneria.Models.Api.DeviceModels
{
    /// <summary>
    /// Body that installs a device on an equipment; forceReplacement first removes whatever
    /// device the equipment had.
    /// </summary>
    [DataContract]
    public class TelemetryDeviceInstallationsCreation
    {
        [DataMember]
        public string equipmentGuid { get; set; }

        [DataMember]
        public bool forceReplacement { get; set; }

        [DataMember]
        public string installationDate { get; set; }
    }
}
