using System.Runtime.Serialization;
using Telneria.Helpers;

namespace Telneria.Models.Api
{
    /// <summary>When the equipment's device was last heard from.</summary>
    [DataContract]
    public class LastSignOfLife
    {
        /// <summary>ISO 8601 with the offset of the place.</summary>
        [DataMember]
        public string date { get; set; }

        public string DisplayDate => date == null ? "" : DateUtils.FormatDateWithTime(DateUtils.ParseWithoutLosingTimeZone(date), false, true);
    }
}
