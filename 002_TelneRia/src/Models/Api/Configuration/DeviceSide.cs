/*
 * Serializable side of a device with its name, GUID and image link, and the data sources on it
 * listed as strings rather than objects.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Telneria.ViewModels;

namespace Telneria.Models.Api.Configuration {
    [DataContract]
    public class DeviceSide {

        [DataMember]
        public List<string> dataSources { get; set; }
        [DataMember]
        public Href image { get; set; }
        [DataMember]
        public string name { get; set; }
        [DataMember]
        public string guid { get; set; }
    }
}
