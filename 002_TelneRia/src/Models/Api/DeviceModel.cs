/*
 * Describes a device model with its category, type and logo. Each member's `DataMember` name is
 * stated explicitly and equals the property name, so renaming a property would not change its
 * serialized name.
 */
using System.Runtime.Serialization;

namespace Telneria.Models.Api
{
    [DataContract]
    public class DeviceModel
    {
        /// <summary>
        /// Since the explicit wire name is given, the C# property can be renamed without changing
        /// the serialized key "guid".
        /// </summary>
        [DataMember(Name = "guid")] public string guid { get; set; }
        [DataMember(Name = "name")] public string name { get; set; }
        [DataMember(Name = "categoryGuid")] public string categoryGuid { get; set; }
        [DataMember(Name = "categoryName")] public string categoryName { get; set; }
        [DataMember(Name = "typeGuid")] public string typeGuid { get; set; }
        [DataMember(Name = "typeName")] public string typeName { get; set; }
        [DataMember(Name = "logo")] public string logo { get; set; }

        /// <summary>
        /// Every member is set from a matching argument.
        /// </summary>
        public DeviceModel(string guid, string name, string categoryGuid, string categoryName, string typeGuid,
            string typeName,
            string logo)
        {
            this.guid = guid;
            this.name = name;
            this.categoryGuid = categoryGuid;
            this.categoryName = categoryName;
            this.typeGuid = typeGuid;
            this.typeName = typeName;
            this.logo = logo;
        }

        /// <summary>
        /// The parameterless constructor leaves every member null.
        /// </summary>
        public DeviceModel()
        {
        }
    }
}
