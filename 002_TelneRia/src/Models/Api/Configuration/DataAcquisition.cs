/*
 * Serializable description of a data acquisition: its GUID, access mode, BLE unit of measure,
 * owning device model and source diagnostic type, each with a link.
 */
using System;
using System.Runtime.Serialization;
using Telneria.ViewModels;

namespace Telneria.Models.Api.Configuration {
    [DataContract]
    public class DataAcquisition {
        public enum AccessModeType {
            R,
            W,
            R_W
        }

        /// <summary>
        /// Inside this class the name Type refers to this nested enum rather than to System.Type,
        /// so deviceModelShape is one of these three values.
        /// </summary>
        public enum Type {
            TELEMETRY,
            THERMOSTAT,
            PLUG
        }

        [DataMember]
        public String guid{ get; set; }
        [DataMember]
        public AccessModeType accessMode { get; set; }

        [DataMember]
        public string bleUnitOfMeasure { get; set; }

        [DataMember]
        public string deviceModelGuid { get; set; }

        [DataMember]
        public Type deviceModelShape { get; set; }

        [DataMember]
        public Href deviceModelHref { get; set; }

        [DataMember]
        public string sourceDiagnosticType { get; set; }

        [DataMember]
        public Href sourceDiagnosticTypeHref { get; set; }
        
    }
}
