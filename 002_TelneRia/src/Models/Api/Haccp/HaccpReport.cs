/*
 * Holds a HACCP temperature report: granularity, unit, a list of records and colour configurations
 * keyed by string. Each Record carries an int configurationId, while the configurations dictionary
 * uses string keys. SingleConfiguration gives the valid range, colder and hotter step thresholds
 * with their colours, and colours for in-range, defrost, switch-on and missing data.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Telneria.Helpers;

namespace Telneria.Models.Api.Haccp
{
    public class HaccpReport
    {
        [DataMember]
        public String granularity { get; set; }
        [DataMember]
        public String unit { get; set; }
        [DataMember]
        public List<Record> records { get; set; }
        [DataMember]
        public Dictionary<String, SingleConfiguration> configurations { get; set; }

        public class SingleConfiguration
        {
            [DataMember]
            public List<double> colderSteps { get; set; }
            /// <summary>
            /// The valid-range bounds are non-nullable doubles, so a missing bound deserializes as
            /// 0 rather than null.
            /// </summary>
            [DataMember]
            public double minValidRange { get; set; }
            [DataMember]
            public double maxValidRange { get; set; }
            [DataMember]
            public List<double> hotterSteps { get; set; }
            [DataMember]
            public List<string> colderColours { get; set; }
            [DataMember]
            public List<string> hotterColours { get; set; }
            [DataMember]
            public string inRangeColour { get; set; }
            [DataMember]
            public string defrostOnColour { get; set; }
            [DataMember]
            public string switchOnColour { get; set; }
            [DataMember]
            public string missingColour { get; set; }
        }

        public class Record
        {
            [DataMember]
            public String date { get; set; }
            /// <summary>
            /// The statistics are nullable, so an absent value stays null rather than reading as 0.
            /// </summary>
            [DataMember]
            public double? min { get; set; }
            [DataMember]
            public double? max { get; set; }
            [DataMember]
            public double? mean { get; set; }
            [DataMember]
            public double? sd { get; set; }
            [DataMember]
            public int configurationId { get; set; }
            /// <summary>
            /// defrostOn and switchOn are nullable, so an unknown state stays distinct from false.
            /// </summary>
            [DataMember]
            public bool? defrostOn { get; set; }
            [DataMember]
            public bool? switchOn { get; set; }
        }
    }
}
