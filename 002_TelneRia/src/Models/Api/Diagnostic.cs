/*
 * Models one diagnostic received from the API, with its type, sampled values, aggregations and
 * optional HACCP limits, and derives temperature display data from it. Every temperature member
 * reads through ReadTemperature, which takes the first value's param2 and falls back to param1, in
 * Celsius. HasHaccp gates the range checks: IsInGoodRange and HaccpColor compare the Celsius
 * reading with the configured limits, while TemperatureText and TempearatureValue convert it only
 * for display.
 */
using Telneria.Helpers;
using Telneria.Models.Api.Haccp;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Telneria.Models.Api
{
    [DataContract]
    public class Diagnostic
    {
        /// <summary>
        /// Each list runs from the shade used just outside the HACCP range to the one used four or
        /// more degrees away; the transparent lists repeat the colour at the same index with a 40
        /// alpha byte in front.
        /// </summary>
        public static List<String>
            coldColors = new List<String>()
            {
                "#93D1FF", "#78C4FD", "#60BAFD", "#3EACFF", "#0D97FF"
            },
            hotColors = new List<String>()
            {
                "#FFBABA", "#FF7B7B", "#FF5252", "#FF0000", "#A70000"
            },

        coldColorsTransparent = new List<string>()
        {
            "#4093D1FF", "#4078C4FD", "#4060BAFD", "#403EACFF", "#400D97FF"
        },
            hotColorsTransparent = new List<string>()
            {
                "#40FFBABA", "#40FF7B7B", "#40FF5252", "#40FF0000", "#40A70000"
            };

        public static string inRangeColor = "F8F8F6";

        [DataMember]
        public String beginDate { get; set; }
        [DataMember]
        public String endDate { get; set; }

        [DataMember]
        public DiagnosticType type { set; get; }

        [DataMember]
        public DiagnosticValue[] values { set; get; }


        [DataMember]
        public DiagnosticAggregation[] aggregations { get; set; }

        [DataMember]
        public JSONHaccpConfiguration haccpConfiguration { get; set; }

        public Boolean HasTemeperatureValue
        {
            get
            {
                if (values != null && values.Length > 0
                    && (values[0].param2 != null || values[0].param1 != null))
                    //The value comes in param2, or in param1 when param2 is not set
                    return true;
                return false;
            }
        }
        public String TemperatureText
        {
            get
            {
                // Shows one decimal of the already rounded TempearatureValue, so a converted 4.567
                // becomes 4.57 and is displayed as 4.6, followed by the unit text.
                return string.Format("{0:F1}", TempearatureValue) + AppSettingsHelper.TemperatureUnitOfMeasureText;
            }
        }

        /*
         * Returns the temperature using the unit of measure set by the user
         */
        public double TempearatureValue
        {
            get
            {
                double value = AppSettingsHelper.GetTemperatureValueFromCelsius(ReadTemperature());

                return Math.Round(value, 2);
            }
        }

        public bool HasHaccp
        {
            get
            {
                return haccpConfiguration != null;
            }
        }

        /// <summary>
        /// Both bounds are inclusive and compared in Celsius, so a reading equal to minTemperature
        /// or maxTemperature counts as in range; without HACCP limits the result is false.
        /// </summary>
        public bool IsInGoodRange
        {
            get
            {
                if (!HasHaccp) return false;
                //In celsius
                double minTemperature = haccpConfiguration.minTemperature;
                double maxTemperature = haccpConfiguration.maxTemperature;
                double currentTemperature = ReadTemperature();
                return currentTemperature >= minTemperature && currentTemperature <= maxTemperature;
            }
        }

        /// <summary>
        /// Grades how far the Celsius reading lies outside the HACCP limits in one-degree steps;
        /// with maxTemperature 5, a reading of 7.5 fails the 9 and 8 checks and passes the 7 check,
        /// returning hotColors[2].
        /// </summary>
        public String HaccpColor
        {
            get
            {
                if (!HasHaccp) return "DarkGray";

                //In celsius
                double minTemperature = haccpConfiguration.minTemperature;
                double maxTemperature = haccpConfiguration.maxTemperature;
                double currentTemperature = ReadTemperature();

                //Over the maximum zone
                if (currentTemperature >= maxTemperature + 4)
                {
                    return hotColors[4];
                }
                if (currentTemperature >= maxTemperature + 3)
                {
                    return hotColors[3];
                }
                if (currentTemperature >= maxTemperature + 2)
                {
                    return hotColors[2];
                }
                if (currentTemperature >= maxTemperature + 1)
                {
                    return hotColors[1];
                }
                // Strict comparison, so a reading exactly at maxTemperature falls through to the
                // cold checks and ends as in range.
                if (currentTemperature > maxTemperature)
                {
                    return hotColors[0];
                }

                //Under the minimum zone
                if (currentTemperature <= minTemperature - 4)
                {
                    return coldColors[4];
                }
                if (currentTemperature <= minTemperature - 3)
                {
                    return coldColors[3];
                }
                if (currentTemperature <= minTemperature - 2)
                {
                    return coldColors[2];
                }
                if (currentTemperature <= minTemperature - 1)
                {
                    return coldColors[1];
                }
                // With minTemperature 0, a reading of -0.5 fails every step above and lands here
                // on coldColors[0], while -1 already returns coldColors[1].
                if (currentTemperature < minTemperature)
                {
                    return coldColors[0];
                }

                //Else, the temperature stimate is in range
                return "DarkGray";
            }
        }

        /**
        * Convenience mehtod for the common case
        * All the diagnostics are handled with the same objects and classes, but they are displayed differently
        */
        public double ReadTemperature()
        {
            // Requires values to hold at least one element with param1 or param2 set, which
            // HasTemeperatureValue checks; otherwise the array access or the cast of a null
            // double? throws.
            if (values[0].param2 != null)
                return (double)values[0].param2;
            return (double)values[0].param1;
        }
    }
}
