/*
 * Holds what is new about a piece of equipment (alarms, diagnostics and last sign of life) plus
 * display helpers, and in the same file the data contracts for an equipment photo and its link and
 * thumbnail. HasAlarms drives FrameColor, so the frame colour changes only while at least one
 * alarm is still open.
 */
using Plugin.Settings;
using Telneria.Models.Api.Users;
using Telneria.Services.Data.RestApi;
using Telneria.Services.Data.RestApi.network;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System;

namespace Telneria.Models.Api.EquipmentModels
{
    [DataContract]
    public class EquipmentNews
    {
        public EquipmentNews(List<Alarm> alarms, List<Diagnostic> diagnostics, LastSignOfLife lastSignOfLife)
        {
            this.alarms = alarms;
            this.diagnostics = diagnostics;
            this.lastSignOfLife = lastSignOfLife;
        }

        public EquipmentNews()
        {
        }

        [DataMember]
        public List<Alarm> alarms { get; set; }

        [DataMember]
        public List<Diagnostic> diagnostics { get; set; }

        [DataMember]
        public LastSignOfLife lastSignOfLife { get; set; }

        /// <summary>
        /// AlarmStateImage returns this fixed name whatever the alarm state; callers decide
        /// visibility through HasAlarms.
        /// </summary>
        public readonly static string IC_ALERT = "ic_alert2";
        
        public string AlarmStateImage
        {
            get => IC_ALERT;
        }

        public bool HasAlarms
        {
            get
            {
                // An alarm counts as open while its closureDate is null; e.g. one closed alarm and
                // one with null closureDate gives true. alarms itself must not be null, since
                // Count is read first.
                if (alarms.Count > 0)
                {
                    return alarms.Any(t => t.closureDate == null);
                }

                return false;
            }
        }

        public string FrameColor
        {
            get
            {
                // No open alarm keeps the frame "White"; any open alarm switches it to the fixed
                // colour code below.
                if(!HasAlarms)
                    return "White";
               
                return "#fffafa";
            }
        }
    }

    [DataContract]
    public class EquipmentPhoto
    {
        /// <summary>
        /// Date and UploadDate are DateTime values, unlike the string dates in the installation
        /// models, so they are parsed during deserialization.
        /// </summary>
        [DataMember]
        public DateTime Date { get; set; }
        [DataMember]
        public string Format { get; set; }
        [DataMember]
        public GeoPosition GeoPosition { get; set; }
        [DataMember]
        public string Guid { get; set; }
        [DataMember]
        public Link Link { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public int Size { get; set; }
        [DataMember]
        public Thumbnail Thumbnail { get; set; }
        [DataMember]
        public DateTime UploadDate { get; set; }
        [DataMember]
        public string UploadedBy { get; set; }
    }

    public class Link
    {
        [DataMember]
        public String Href { get; set; }
    }

    public class Thumbnail
    {
        [DataMember]
        public String Href { get; set; }
    }
}
