using System.Runtime.Serialization;

namespace Telneria.Models.Api.DeviceModels
{
    /// <summary>The newest firmware for a device's type, and whether the device should take it.</summary>
    [DataContract]
    public class LatestFirmware
    {
        [DataMember]
        public bool shouldUpdate { get; set; }

        [DataMember]
        public TelemetryDeviceFirmware latest { get; set; }
    }
}
