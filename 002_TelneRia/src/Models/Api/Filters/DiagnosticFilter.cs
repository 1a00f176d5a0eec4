/*
 * Builds the request filter for diagnostic data: a time window as two ISO 8601 strings, an
 * optional guid, and diagnostic types that each carry a pixel count and optional aggregations.
 * Each factory converts its times into the given zone by its system ID, formats them, and adds one
 * type entry. Callers can append more entries with addDiagnosticTypeFilter. types, beginDate and
 * endDate are private but marked DataMember, so they are serialized while callers can set them
 * only through these methods.
 */
using Telneria.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using static Telneria.Models.Api.Filters.DiagnosticAggregation;

namespace Telneria.Models.Api.Filters
{
    [DataContract]
    public class DiagnosticFilter
    {
        [DataMember]
        List<DiagnosticFilterType> types { get; set; } = new List<DiagnosticFilterType>();

        [DataMember]
        string beginDate { get; set; }

        [DataMember]
        string endDate { get; set; }

        [DataMember]
        public string guid { get; set; }


        /// <summary>
        /// An aggregation is attached only when both the function and the parameter index are
        /// given; with either one null the entry has an empty aggregations list. Each call appends,
        /// so two calls with the same GUID add two entries.
        /// </summary>
        public void addDiagnosticTypeFilter(string diagnosticTypeGuid, int numberOfPixels, Aggregation? aggregationFunction, int? aggregationParamIndex)
        {
            var type = new DiagnosticFilterType(diagnosticTypeGuid, numberOfPixels);

            if (aggregationFunction != null && aggregationParamIndex != null)
            {
                type.addAggregation(new DiagnosticAggregation((Aggregation)aggregationFunction, (int)aggregationParamIndex));
            }

            types.Add(type);
        }

        public static DiagnosticFilter Last6Hours(String diagnosticTypeGuid, TimeZoneInfo timeZone)
        {
            DateTime now = DateTime.Now;

            // The end is taken before the six hours are subtracted, and both ends pass through the
            // same zone conversion; e.g. at 14:00 local in a zone two hours ahead, the window runs
            // from 10:00 to 16:00 in that zone.
            var filter = new DiagnosticFilter { endDate = DateUtils.ToIso8601(TimeZoneInfo.ConvertTimeBySystemTimeZoneId(now, timeZone.Id)) };

            now = now.AddHours(-6);

            filter.beginDate = DateUtils.ToIso8601(TimeZoneInfo.ConvertTimeBySystemTimeZoneId(now, timeZone.Id));

            filter.addDiagnosticTypeFilter(diagnosticTypeGuid, 400, null, null);

            return filter;
        }


        /// <summary>
        /// Same as Last6Hours, with 400 pixels and no aggregation; only the start moves 12 hours
        /// back instead of 6.
        /// </summary>
        public static DiagnosticFilter Last12Hours(String diagnosticTypeGuid, TimeZoneInfo timeZone)
        {
            DateTime now = DateTime.Now;

            var filter = new DiagnosticFilter { endDate = DateUtils.ToIso8601(TimeZoneInfo.ConvertTimeBySystemTimeZoneId(now, timeZone.Id)) };

            now = now.AddHours(-12);

            filter.beginDate = DateUtils.ToIso8601(TimeZoneInfo.ConvertTimeBySystemTimeZoneId(now, timeZone.Id));

            filter.addDiagnosticTypeFilter(diagnosticTypeGuid, 400, null, null);

            return filter;
        }

        /// <summary>
        /// Adds one LAST aggregation on paramIndex with numberOfPixels 0; e.g. hours 24 makes the
        /// window run from 24 hours ago to now, both in the target zone.
        /// </summary>
        public static DiagnosticFilter LastValueInXHours(String diagnosticTypeGuid, TimeZoneInfo timeZone, int hours, int paramIndex) {
            DateTime now = DateTime.Now;

            var filter = new DiagnosticFilter { endDate = DateUtils.ToIso8601(TimeZoneInfo.ConvertTimeBySystemTimeZoneId(now, timeZone.Id)) };

            // hours is subtracted as given, so a negative value places beginDate after endDate.
            now = now.AddHours(-hours);

            filter.beginDate = DateUtils.ToIso8601(TimeZoneInfo.ConvertTimeBySystemTimeZoneId(now, timeZone.Id));

            filter.addDiagnosticTypeFilter(diagnosticTypeGuid, 0, DiagnosticAggregation.Aggregation.LAST, paramIndex);
            
            return filter;
        }

        /// <summary>
        /// Overload without paramIndex: same window, but 800 pixels and no aggregation.
        /// </summary>
        public static DiagnosticFilter LastValueInXHours(String diagnosticTypeGuid, TimeZoneInfo timeZone, int hours)
        {
            DateTime now = DateTime.Now;

            var filter = new DiagnosticFilter { endDate = DateUtils.ToIso8601(TimeZoneInfo.ConvertTimeBySystemTimeZoneId(now, timeZone.Id)) };

            now = now.AddHours(-hours);

            filter.beginDate = DateUtils.ToIso8601(TimeZoneInfo.ConvertTimeBySystemTimeZoneId(now, timeZone.Id));

            filter.addDiagnosticTypeFilter(diagnosticTypeGuid, 800, null, null);

            return filter;
        }


        /// <summary>
        /// from and to are converted as given, with no ordering check; their DateTime Kind decides
        /// which zone they are converted from, pixel defaults to 800 and no aggregation is added.
        /// </summary>
        public static DiagnosticFilter ValuesBetweenDates(String diagnosticTypeGuid, DateTime from, DateTime to, TimeZoneInfo timeZone, int pixel = 800) {
            var filter = new DiagnosticFilter
            {
                beginDate = DateUtils.ToIso8601(TimeZoneInfo.ConvertTimeBySystemTimeZoneId(from, timeZone.Id)),
                endDate = DateUtils.ToIso8601(TimeZoneInfo.ConvertTimeBySystemTimeZoneId(to, timeZone.Id)),
            };

            filter.addDiagnosticTypeFilter(diagnosticTypeGuid, pixel, null, null);

            return filter;
        }
    }

    /// <summary>
    /// One serialized entry per diagnostic type; its aggregations list is created in the
    /// constructor, so it is never null and only grows through addAggregation.
    /// </summary>
    [DataContract]
    class DiagnosticFilterType
    {
        [DataMember]
        String guid;
        [DataMember]
        int numberOfPixels;
        [DataMember]
        List<DiagnosticAggregation> aggregations;

        public DiagnosticFilterType(String guid, int numberOfPixels)
        {
            this.guid = guid;
            this.numberOfPixels = numberOfPixels;
            aggregations = new List<DiagnosticAggregation>();
        }

        public void addAggregation(DiagnosticAggregation aggregation)
        {
            aggregations.Add(aggregation);
        }
    }
}
