using System.Collections.Generic;
using System.Runtime.Serialization;
using Telneria.Helpers;

namespace Telneria.Models.Api
{
    /// <summary>
    /// The work order opened on an alarm, as the alarm carries it: its activities (notes and
    /// operations). A dummy work order is the one the back-end keeps for notes written on an alarm
    /// that nobody works on.
    /// </summary>
    [DataContract]
    public class PartialWorkOrder
    {
        [DataMember]
        public string guid { get; set; }

        [DataMember]
        public bool dummy { get; set; }

        [DataMember]
        public List<Note> activities { get; set; }

        public bool IsDummy() => dummy;
    }

    /// <summary>One activity of a work order; NOTE_ACTION_GUID marks a plain note.</summary>
    [DataContract]
    public class Note
    {
        public static readonly string NOTE_ACTION_GUID = "5b8e6f4c-1d2a-4c3b-9e7f-0a1b2c3d4e5f";

        [DataMember]
        public string guid { get; set; }

        [DataMember]
        public string typeGuid { get; set; }

        [DataMember]
        public string note { get; set; }

        [DataMember]
        public string author { get; set; }

        /// <summary>ISO 8601 with the offset of the place.</summary>
        [DataMember]
        public string date { get; set; }

        public string OperationDate => date == null ? "" : DateUtils.FormatDateWithTime(DateUtils.ParseWithoutLosingTimeZone(date), false, true);

        public string NoteWithAuthor => string.IsNullOrEmpty(author) ? note : author + ": " + note;
    }

    /// <summary>Body that opens a work order on an alarm, with an optional first note.</summary>
    [DataContract]
    public class WorkorderCreator
    {
        [DataMember]
        public string note { get; set; }
    }
}
