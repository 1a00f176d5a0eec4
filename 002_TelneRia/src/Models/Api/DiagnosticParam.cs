/*
 * Describes one parameter of a diagnostic type: its index, meaning and unit, each with a localized
 * form, plus optional bounds.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Telneria.Models.Api
{
    public class DiagnosticParam
    {
        [DataMember]
        private Int16 index { get; set; }

        [DataMember]
        private String meaning { get; set; }

        [DataMember]
        private String meaningLocalized { get; set; }

        [DataMember]
        private String unitMeasure { get; set; }

        [DataMember]
        private String unitMeasureLocalized { get; set; }

        /// <summary>
        /// Null when the parameter has no lower or upper limit.
        /// </summary>
        [DataMember]
        private Double? lowerBound { get; set; }

        [DataMember]
        private Double? upperBound { get; set; }
    }
}
