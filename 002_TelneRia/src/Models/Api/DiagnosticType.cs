using System;
using System.Runtime.Serialization;
namespace Telneria.Models.Api
{
    /// <summary>
    /// Diagnostic kinds are told apart by guid, matched against the fixed constants below; a spot
    /// type links to its source type through sourceDiagnosticType.
    /// </summary>
    public class DiagnosticType : IComparable<DiagnosticType>
    {
        public static readonly String SET_POINT_TEMPERATURE = "6c0c1042-1d24-11e8-8cd2-525400c5f801";
        public static readonly String DOOR_SWITCH_STATUS = "6c0c3a5e-1d24-11e8-8cd2-525400c5f801";
        public static readonly String DOOR_SWITCH_STATUS_SPOT = "e672bc8c-f27e-4803-a99b-4340163929e8";

        /**
         * Guids of the types to check if a diagnostic is a defrost
         */
        public static readonly String DEFROST = "6c0ba8d2-1d24-11e8-8cd2-525400c5f801";
        public static readonly String DEFROST_SPOT_TYPE = "c80d8da7-ebfa-4fe2-9eaf-6308ad025afb";

        /**
         * Guids of the types to check if a diagnostic is the signal power
         */
        public static readonly String SIGNAL_POWER = "482d9e4f-16fe-4eba-80c4-cb5098d8ddfd";
        public static readonly String SIGNAL_POWER_SPOT = "6c0c18bc-1d24-11e8-8cd2-525400c5f801";
        /**
         * The supported formats.
         */
        public enum FORMAT
        {
            MOBILE_LINE_CHART_WIDGET, MOBILE_STATE_WIDGET
        }

        //data
        [DataMember]
        public bool aggregated { set; get; }
        [DataMember]
        public String categoryGuid { get; set; }
        [DataMember]
        public String categoryName { get; set; }
        [DataMember]
        public String dataOwner { get; set; }
        [DataMember]
        public String guid { set; get; }
        [DataMember]
        public String name { get; set; }
        [DataMember]
        public Int16? order { set; get; }
        [DataMember]
        public DiagnosticType sourceDiagnosticType { get; set; }
        [DataMember]
        public FORMAT? format { get; set; }
        [DataMember]
        public bool supportsHaccp { get; set; }

        [DataMember]
        public DiagnosticParam[] diagnosticParams { get; set; }

        /**
        * Just to define a standard way to order the diagnostics, by name
        */
        public int CompareTo(DiagnosticType other)
        {
            // Throws if name is null on this instance, and if other is null.
            return this.name.CompareTo(other.name);
        }

        public Boolean isSetPoint()
        {
            return guid.Equals(SET_POINT_TEMPERATURE);
        }

        /**
        * Uses to if we should show the door sensor
        */
        public Boolean isDoorStatusSwitch()
        {
            // Matches this type or its direct source only, not the whole source chain; guid must
            // not be null.
            return guid.Equals(DOOR_SWITCH_STATUS) || guid.Equals(DOOR_SWITCH_STATUS_SPOT)
                || (sourceDiagnosticType != null && sourceDiagnosticType.guid.Equals(DOOR_SWITCH_STATUS))
                || (sourceDiagnosticType != null && sourceDiagnosticType.guid.Equals(DOOR_SWITCH_STATUS_SPOT));
        }

        public Double? readTemperatureDiagnosticParam(Diagnostic diagnostic)
        {
            // Same param2-then-param1 rule as Diagnostic.ReadTemperature, but returns null instead
            // of throwing when both are missing; values must still hold an element.
            Double? temperature = diagnostic.values[0].param2;
            if (temperature == null)
            {
                temperature = diagnostic.values[0].param1;
            }
            return temperature;
        }

        /**
         * True if this diagnostic has a defined mobile_line_chart_widget format.
         */
        public Boolean hasLineChartWidgetRepresentation()
        {
            if (hasExistingWidgetFormat())
            {
                // format is nullable, so this compares the boxed value; it is only reached when a
                // format is set.
                return format.Equals(FORMAT.MOBILE_LINE_CHART_WIDGET);
            }
            return false;
        }

        /**
         * True if this diagnostic has a defined mobile_state_widget format.
         */
        public Boolean hasStateWidgetRepresentation()
        {
            if (hasExistingWidgetFormat())
            {
                return format.Equals(FORMAT.MOBILE_STATE_WIDGET);
            }
            return false;
        }

        /**
         * True if this diagnostic uses a specific widget format, like line chart mobile.
         */
        public Boolean hasExistingWidgetFormat()
        {
            return format != null;
        }

        /**
         * It follows the relationship of this diagnostic type with its source type until a root diagnostic type is found.
         * It handles the original/source diagnostic types relationship of spot temperature probes.
         * @return the root diagnostic type related with spot relationship with its source type.
         */
        public DiagnosticType getRootDiagnosticType()
        {
            // Recursive; a cycle in the source links would never end.
            if (sourceDiagnosticType != null)
            {
                return sourceDiagnosticType.getRootDiagnosticType();
            }
            return this;
        }

        /**
         * Checks if the current diagnostic type is the source or the spot type of a defrost
         */
        public Boolean IsDefrost()
        {
            // Uses == so a null guid gives false here instead of throwing.
            return guid == DEFROST ||
                guid == DEFROST_SPOT_TYPE ||
                (sourceDiagnosticType != null && (sourceDiagnosticType.guid == DEFROST ||
                    sourceDiagnosticType.guid == DEFROST_SPOT_TYPE));
        }

        /**
         * Checks if the diagnostic is a signal power meassure
         */
        public Boolean isSignalPower()
        {
            // Unlike the door and defrost checks, the source type is not consulted.
            return guid.Equals(SIGNAL_POWER) ||
                guid.Equals(SIGNAL_POWER_SPOT);
        }

        /**
         * Compare equals between two DiagnosticType checking the guid
         * @param o
         * @return true if the element are the same
         */
        public bool equals(DiagnosticType o)
        {
            // Only the guid decides equality; two distinct instances with the same guid are equal,
            // and a null guid on this instance throws.
            if (o == null) return false;
            return (this == o) || (this.guid.Equals(o.guid));
        }
    }
}
