/*
 * Serializable data source: identity, type, the device side it belongs to, whether it is
 * configurable, and its default acquisition and diagnostic type.
 */
using System.Runtime.Serialization;
using Telneria.ViewModels;

namespace Telneria.Models.Api.Configuration {
    [DataContract]
    public class DataSource {
        [DataMember]
        public string guid { get; set; }

        [DataMember]
        public string name { get; set; }

        [DataMember]
        public string typeGuid { get; set; }

        [DataMember]
        public string typeName { get; set; }

        /// <summary>
        /// Optional; DataConfiguration.CompareTo sorts by it in ascending order and puts sources
        /// without a position last.
        /// </summary>
        [DataMember]
        public int? position { get; set; }

        [DataMember]
        public string deviceSideGuid { get; set; }

        [DataMember]
        public bool configurable { get; set; }

        [DataMember]
        public string defaultDataAcquisitionGuid { get; set; }

        [DataMember]
        public DiagnosticType defaultDiagnosticType { get; set; }
    }
}
