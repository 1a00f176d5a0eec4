/*
 * Describes a thermostat model from the API: its category, type, manufacturer codes, logo and
 * whether it is configurable. All values are set through the constructor or the property setters.
 */
using System.Runtime.Serialization;

namespace Telneria.Models.Api
{
    [DataContract]
    public class ThermostatModel
    {
        /// <summary>
        /// manufacturerModelCode is nullable, while manufacturerCode always carries a value.
        /// </summary>
        public ThermostatModel(string categoryGuid, string categoryName, bool configurable, string guid, string logo, int manufacturerCode, int? manufacturerModelCode, string name, string typeGuid, string typeName)
        {
            this.categoryGuid = categoryGuid;
            this.categoryName = categoryName;
            this.configurable = configurable;
            this.guid = guid;
            this.logo = logo;
            this.manufacturerCode = manufacturerCode;
            this.manufacturerModelCode = manufacturerModelCode;
            this.name = name;
            this.typeGuid = typeGuid;
            this.typeName = typeName;
        }

        public string categoryGuid { get; set; }

        public string categoryName { get; set; }

        public bool configurable { get; set; }

        public string guid { get; set; }

        public string logo { get; set; }

        public int manufacturerCode { get; set; }

        public int? manufacturerModelCode { get; set; }

        public string name { get; set; }

        public string typeGuid { get; set; }

        public string typeName { get; set; }
    }
}
