/*
 * Models a company and its parent, with type checks against fixed type GUIDs. The parent fields
 * let one object answer questions about its whole hierarchy; `ParentGuid`, `IsQuavalix` and
 * `IsCustomerOriented` each consult both levels.
 */
using System.Runtime.Serialization;

namespace Telneria.Models.Api
{
    [DataContract]
    public class Company
    {
        public static string QUAVALIX = "18668c2e-978c-11e7-952d-525400c5f801";

        public static string COMPANY_TYPE_INDEPENDENT =
            "e8636a7f-de16-4289-b632-eb9c356b82f5";

        public static string COMPANY_TYPE_TECHNICAL_CENTER = "fd906476-b368-406e-808a-3c34cd62e21a";
        public static string COMPANY_TYPE_MANUFACTURER = "99022df4-1c86-4f9b-b720-ddd14a9563f8";
        [DataMember] public bool customerOriented { get; set; }
        [DataMember] public string guid { get; set; }
        [DataMember] public string name { get; set; }
        [DataMember] public bool parentCustomerOriented { get; set; }
        [DataMember] public string parentGuid { get; set; }
        [DataMember] public string parentName { get; set; }
        [DataMember] public string parentTypeGuid { get; set; }
        [DataMember] public string parentTypeName { get; set; }
        [DataMember] public string typeGuid { get; set; }
        [DataMember] public string typeName { get; set; }
        [DataMember] public string country { get; set; }

        /// <summary>
        /// A company without a parent uses its own guid, so the result is only null when both are
        /// null.
        /// </summary>
        public string ParentGuid => parentGuid != null ? parentGuid : guid;

        /// <summary>
        /// Calling `Equals` on the constant tolerates a null `guid` or `parentGuid`; a match on
        /// either level returns true.
        /// </summary>
        public bool IsQuavalix() => QUAVALIX.Equals(guid) || QUAVALIX.Equals(parentGuid);

        /// <summary>
        /// Being customer oriented is inherited: the parent's flag alone is enough.
        /// </summary>
        public bool IsCustomerOriented() => parentCustomerOriented || customerOriented;

        /// <summary>
        /// Calling `typeGuid.Equals` throws when `typeGuid` is null, as does `IsTechnicalCenter`,
        /// whereas `IsIndependent` uses == and simply returns false.
        /// </summary>
        internal bool IsManufacturer() => typeGuid.Equals(COMPANY_TYPE_MANUFACTURER);
        internal bool IsTechnicalCenter() => typeGuid.Equals(COMPANY_TYPE_TECHNICAL_CENTER);
        public bool IsIndependent() => typeGuid == COMPANY_TYPE_INDEPENDENT;

        #region Constructors

        /// <summary>
        /// `country` is not a parameter here, so it stays null unless set afterwards or filled by
        /// deserialization.
        /// </summary>
        public Company(bool customerOriented, string guid, string name, bool parentCustomerOriented, string parentGuid,
            string parentName, string parentTypeGuid, string parentTypeName, string typeGuid, string typeName)
        {
            this.customerOriented = customerOriented;
            this.guid = guid;
            this.name = name;
            this.parentCustomerOriented = parentCustomerOriented;
            this.parentGuid = parentGuid;
            this.parentName = parentName;
            this.parentTypeGuid = parentTypeGuid;
            this.parentTypeName = parentTypeName;
            this.typeGuid = typeGuid;
            this.typeName = typeName;
        }

        public Company()
        {
        }

        #endregion
    }
}
