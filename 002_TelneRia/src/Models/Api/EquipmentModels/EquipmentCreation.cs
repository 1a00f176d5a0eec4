/*
 * Request body for creating equipment: codes, GUID, model GUID, name and an optional first
 * installation. Some members are fields and others properties, but all carry DataMember, so all
 * are serialized. firstInstallation is set by neither constructor and stays null unless assigned,
 * for example from EquipmentInstallationCreation.From.
 */
using System.Runtime.Serialization;

namespace Telneria.Models.Api.EquipmentModels
{
    [DataContract]
    public class EquipmentCreation
    {
        public EquipmentCreation(Code customerCode, string guid, Code manufacturerCode, string modelGuid, string name)
        {
            this.customerCode = customerCode;
            this.guid = guid;
            this.manufacturerCode = manufacturerCode;
            this.modelGuid = modelGuid;
            this.name = name;
        }

        public EquipmentCreation()
        {
        }

        [DataMember]
        public Code customerCode { get; set; }

        [DataMember]
        public string guid { get; set; }

        [DataMember]
        public EquipmentInstallationCreation firstInstallation;

        [DataMember]
        public Code manufacturerCode { get; set; }

        [DataMember]
        public string modelGuid;

        [DataMember]
        public string name;
    }
}
