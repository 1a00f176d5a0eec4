/*
 * Serializable device layout: the list of device sides and an image link for the whole device.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Telneria.ViewModels;

namespace Telneria.Models.Api.Configuration {
    [DataContract]
    public class DeviceStructure {

        [DataMember]
        public List<DeviceSide> deviceSides { get; set; }

        [DataMember]
        public Href image { get; set; }
    }
}
