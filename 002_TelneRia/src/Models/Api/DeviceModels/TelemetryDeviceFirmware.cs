/*
 * Serializable firmware record for a telemetry device with its build, version, type and download
 * link, plus checks on the firmware type GUID and the configurability version.
 */
using System;
using System.Runtime.Serialization;

namespace Telneria.Models.Api.DeviceModels {
    [DataContract]
    public class TelemetryDeviceFirmware {
        public TelemetryDeviceFirmware(int build, Href firmware, string guid, int testLevel, string typeAppname, string typeDescription, string typeGuid, string version) {
            this.build = build;
            this.firmware = firmware;
            this.guid = guid;
            this.testLevel = testLevel;
            this.typeAppname = typeAppname;
            this.typeDescription = typeDescription;
            this.typeGuid = typeGuid;
            this.version = version;
        }
        public TelemetryDeviceFirmware() {
        }

        [DataMember]
        public int build { get; set; }

        [DataMember]
        public Href firmware { get; set; }

        [DataMember]
        public string guid { get; set; }

        [DataMember]
        public int testLevel { get; set; }

        [DataMember]
        public string typeAppname { get; set; }

        [DataMember]
        public string typeDescription { get; set; }
        [DataMember]
        public string typeGuid { get; set; }
        [DataMember]
        public string version { get; set; }
        [DataMember]
        public string configurabilityVersion { get; set; }

        /// <summary>
        /// IsPradV4 compares typeGuid against this value with ordinal, case-sensitive string
        /// equality.
        /// </summary>
        public static string PRAD_V4_TYPE = "ed394c98-a2cc-11e7-bbc8-525400c5f801";
        public bool IsPradV4
        {
            // typeGuid must be non-null, otherwise the Equals call throws instead of returning
            // false.
            get { return typeGuid.Equals(PRAD_V4_TYPE); }
        }

        /// <summary>
        /// An exact, case-sensitive match on "V2", so "v2" gives false. A null
        /// configurabilityVersion throws, and the constructor with arguments does not set this
        /// field.
        /// </summary>
        public bool IsConfigurabilityVersionV2()
        {
            return configurabilityVersion.Equals("V2");
        }
    }
}
