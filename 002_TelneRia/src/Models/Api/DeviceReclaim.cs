/*
 * Pairs a device code with a PIN for a device reclaim request.
 */
using System.Runtime.Serialization;

namespace Telneria.Models.Api
{
    [DataContract]
    public class DeviceReclaim
    {
        [DataMember] public string pin { get; set; }
        [DataMember] public string deviceCode { get; set; }

        /// <summary>
        /// The parameter `pIN` is stored in the `pin` member.
        /// </summary>
        public DeviceReclaim(string pIN, string deviceCode)
        {
            this.pin = pIN;
            this.deviceCode = deviceCode;
        }
    }
}
