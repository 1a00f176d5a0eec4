/*
 * Serializable telemetry device model with category, type and logo, plus family checks that
 * compare the model's own GUID, and for Octo also its type GUID, against fixed GUID strings. Each
 * check runs a plain string comparison on every read, so guid, and typeGuid for IsOcto, must be
 * set before any of them is used.
 */
using System;
using System.Runtime.Serialization;
using Telneria.Models.Api.DeviceModels;

namespace Telneria.Models.Api.DeviceModels {
    [DataContract]
    public class TelemetryDeviceModel {
        /// <summary>
        /// Sets every serialized field from the arguments; the parameterless constructor leaves the
        /// strings null and configurable false.
        /// </summary>
        public TelemetryDeviceModel(string categoryGuid, string categoryName, bool configurable, string guid, string logo, string name, string typeGuid, string typeName) {
            this.categoryGuid = categoryGuid;
            this.categoryName = categoryName;
            this.configurable = configurable;
            this.guid = guid;
            this.logo = logo;
            this.name = name;
            this.typeGuid = typeGuid;
            this.typeName = typeName;
        }
        public TelemetryDeviceModel() {
        }

        [DataMember]
        public string categoryGuid { get; set; }

        [DataMember]
        public string categoryName { get; set; }

        [DataMember]
        public bool configurable { get; set; }

        [DataMember]
        public string guid { get; set; }

        [DataMember]
        public string logo { get; set; }

        [DataMember]
        public string name { get; set; }

        [DataMember]
        public string typeGuid { get; set; }

        [DataMember]
        public string typeName { get; set; }

        /// <summary>
        /// Static fields rather than constants, so each check reads their current values at the
        /// moment it runs.
        /// </summary>
        public static string SC4_DIRECT_DEVICE_MODEL = "3c355c24-b81b-11e8-a34b-525400c5f801";
        public static string SC4MB_DEVICE_MODEL = "8ea5bb70-b81b-11e8-a34b-525400c5f801";
        public static string SC4_BEER_DEVICE_MODEL = "27fa9e04-0286-4ec2-92b7-9e2bbcf44230";
        public static string SC4_DIRECT_R410_MODEL = "199b703e-a985-11e9-932d-82215884149d";
        public static string SC4_DIRECT_HC = "fb49015e-3561-11eb-89d1-a2a09b6e9042";
        public static string SC4_MODBUS_R410_MODEL = "1e8276e2-a985-11e9-932d-82215884149d";
        public static string SC4_MODBUS_HC = "86e4a1be-3562-11eb-89d1-a2a09b6e9042";
        public static string OCTO_FOR_SLOT_R410_MODEL = "199b703e-a985-11e9-932d-82215884149d";
        public static string OCTO_FOR_SLOT_R410_SH_MODEL = "199b703e-a985-11e9-932d-82215884149d";
        public static string OCTO_DEVICE_MODEL_TYPE = "34ad1a7a-77b7-4d3c-9469-9987535c0d31";
        /// <summary>
        /// The only check that also looks at typeGuid, so any model of the Octo type counts even
        /// when its own GUID is not listed. A null guid throws before typeGuid is examined.
        /// </summary>
        public bool IsOcto => guid.Equals(OCTO_FOR_SLOT_R410_MODEL) || guid.Equals(OCTO_FOR_SLOT_R410_SH_MODEL) || typeGuid.Equals(OCTO_DEVICE_MODEL_TYPE);

        public bool IsSc4Modbus =>
                    guid.Equals(SC4_MODBUS_R410_MODEL) || guid.Equals(SC4MB_DEVICE_MODEL) || guid.Equals(SC4_MODBUS_HC);

        /// <summary>
        /// Short-circuits on the first hit; a model whose guid equals SC4_DIRECT_HC returns true at
        /// the third comparison.
        /// </summary>
        public bool IsDirect =>
                    guid.Equals(SC4_DIRECT_DEVICE_MODEL) || guid.Equals(SC4_DIRECT_R410_MODEL) ||
                    guid.Equals(SC4_DIRECT_HC);

        public bool IsSc4Beer =>
                    guid.Equals(SC4_BEER_DEVICE_MODEL);
    }
}
