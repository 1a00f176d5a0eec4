/*
 * Carries the criteria for a device filter: one code, one or more GUIDs, numeric device ids and an
 * optional installed flag. Every member may be left null, and the explicit serialized names equal
 * the property names.
 */
using System.Runtime.Serialization;

namespace Telneria.Models.Api
{
    [DataContract]
    public class DevicesFilterCreation
    {
        [DataMember(Name = "deviceCode")] public string deviceCode { get; set; }
        [DataMember(Name = "guid")] public string guid { get; set; }
        /// <summary>
        /// `guid` and `guids` are separate members, so both a single GUID and an array can be sent
        /// in one request.
        /// </summary>
        [DataMember(Name = "guids")] public string[] guids { get; set; }
        [DataMember(Name = "idsDevices")] public int[] idsDevices { get; set; }
        /// <summary>
        /// A nullable flag lets the request leave `installed` unset instead of forcing true or
        /// false.
        /// </summary>
        [DataMember(Name = "installed")] public bool? installed { get; set; }

        public DevicesFilterCreation(string deviceCode, string guid, string[] guids, int[] idsDevices, bool? installed)
        {
            this.deviceCode = deviceCode;
            this.guid = guid;
            this.guids = guids;
            this.idsDevices = idsDevices;
            this.installed = installed;
        }

        /// <summary>
        /// The parameterless constructor leaves every criterion null.
        /// </summary>
        public DevicesFilterCreation()
        {
        }
    }
}
