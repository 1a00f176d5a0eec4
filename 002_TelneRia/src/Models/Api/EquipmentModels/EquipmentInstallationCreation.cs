/*
 * Request body that places equipment at a location: location GUID, installation date string and a
 * moveLinked flag. From is the shortcut that fills the location and stamps the current time,
 * leaving moveLinked at its default false; the constructor lets callers set all three explicitly.
 */
using System;
using System.Runtime.Serialization;
using Telneria.Helpers;
using Telneria.Models.Api.DeviceModels;
using Telneria.Models.Api.Plants;

namespace Telneria.Models.Api.EquipmentModels
{
    [DataContract]
    public class EquipmentInstallationCreation
    {
        public EquipmentInstallationCreation(bool moveLinked, string locationGuid, String installationDate)
        {
            this.moveLinked = moveLinked;
            this.locationGuid = locationGuid;
            this.installationDate = installationDate;
        }

        public EquipmentInstallationCreation()
        {
        }

        [DataMember]
        public bool moveLinked { get; set; }

        [DataMember]
        public String locationGuid { get; set; }

        [DataMember]
        public String installationDate { get; set; }

        public static EquipmentInstallationCreation From(String guid)
        {
            var equipmentInstallationCreation = new EquipmentInstallationCreation
            {
                locationGuid = guid
            };
            
            // DateTime.Now is the device's local time, and that local value is what ToIso8601Zoned
            // formats.
            DateTime nowDate = DateTime.Now;
            
            equipmentInstallationCreation.installationDate = DateUtils.ToIso8601Zoned(nowDate);
            
            return equipmentInstallationCreation;
        }
    }
}
