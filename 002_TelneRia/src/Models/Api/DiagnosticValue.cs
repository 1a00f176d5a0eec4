/*
 * Holds one sampled diagnostic value: a start date, an optional duration and up to three nullable
 * numeric parameters.
 */
using System;
using System.Runtime.Serialization;

namespace Telneria.Models.Api
{
    public class DiagnosticValue
    {
        [DataMember]
        public String beginDate { get; set; }
        [DataMember]
        public int? duration { get; set; }
        [DataMember]
        public Double? param1 { get; set; }
        [DataMember]
        public Double? param2 { get; set; }
        [DataMember]
        public Double? param3 { get; set; }

        /// <summary>
        /// True only when all three parameters are null; beginDate and duration are not checked.
        /// </summary>
        public Boolean IsEmpty()
        {
            return param1 == null && param2 == null && param3 == null;
        }
    }
}
