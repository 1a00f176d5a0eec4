/*
 * Builds the sort expression for API queries. A Sort collects SortParam entries in call order
 * through chainable By* methods, and ToString joins them into one comma-separated string. Each
 * SortParam pairs a criterion (guid, position or rank) with optional data and a direction. Earlier
 * entries come first in the output, so the order of the By* calls is the sort priority.
 */
using Telneria.Models.Api.LocationsModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;

namespace Telneria.Models.Api
{
    /// <summary>
    /// Each By* method appends one criterion and returns the same instance, so calls chain and
    /// earlier calls keep higher priority.
    /// </summary>
    public class Sort
    {
        public Sort()
        {
            // Starts with an empty list, so a fresh Sort renders as an empty string.
            SortParams = new List<SortParam>();
        }

        public List<SortParam> SortParams { get; set; }

        public Sort ByGuidAsc()
        {
            SortParams.Add(new SortParam(SortParam.SortBy.GUID, null, true));
            return this;
        }

        public Sort ByGuidDesc()
        {
            SortParams.Add(new SortParam(SortParam.SortBy.GUID, null, false));
            return this;
        }

        /// <summary>
        /// The position is stored as the entry's data and rendered later as "(lat,lon)".
        /// </summary>
        public Sort ByNearestAsc(GeoPosition position)
        {
            SortParams.Add(new SortParam(SortParam.SortBy.POSITION, position, true));
            return this;
        }

        public Sort ByNearestDesc(GeoPosition position)
        {
            SortParams.Add(new SortParam(SortParam.SortBy.POSITION, position, false));
            return this;
        }

        /// <summary>
        /// The rank object is stored as data and rendered later as its four fields in parentheses.
        /// </summary>
        public Sort ByRankAsc(LocationRank locationRank)
        {
            SortParams.Add(new SortParam(SortParam.SortBy.RANK, locationRank, true));
            return this;
        }

        public Sort ByRankDesc(LocationRank locationRank)
        {
            SortParams.Add(new SortParam(SortParam.SortBy.RANK, locationRank, false));
            return this;
        }

        /// <summary>
        /// Renders each entry as url-encoded direction sign, criterion name and optional arguments,
        /// joined by commas. For example, ByGuidAsc().ByNearestDesc(lat 45.4642, lon 9.19) gives
        /// "%2bguid,-position(45.46,9.19)". UrlEncode turns "+" into "%2b" and leaves "-" as it is.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // Despite its name, this flag is true once an entry has been written, so a comma goes
            // before every entry except the first.
            bool isFirst = false;

            foreach (SortParam sortParam in this.SortParams)
            {
                if (isFirst) { sb.Append(","); }

                sb.Append(System.Web.HttpUtility.UrlEncode(sortParam.GetOrderOperator()))
                    .Append(SortParam.GetDescriptorString(sortParam.Descriptor));

                // If a position entry's data is not a GeoPosition, only the sign and name are
                // written, with no parentheses.
                if (sortParam.Descriptor.Equals(SortParam.SortBy.POSITION))
                {
                    if (sortParam.Data is GeoPosition)
                    {
                        GeoPosition location = ((GeoPosition)sortParam.Data);
                        // The "F" format with en-GB gives two decimals and a '.' separator, so the
                        // output does not depend on the device culture.
                        sb.Append("(")
                            .Append(location.latitude.ToString("F", System.Globalization.CultureInfo.CreateSpecificCulture("en-GB")))
                            .Append(",")
                            .Append(location.longitude.ToString("F", System.Globalization.CultureInfo.CreateSpecificCulture("en-GB")))
                            .Append(")");
                    }
                }
                else if (sortParam.Descriptor.Equals(SortParam.SortBy.RANK))
                {
                    // The rank fields are appended in this fixed order: rankType,
                    // equipmentCategoryGuid, startPeriod, endPeriod.
                    if (sortParam.Data is LocationRank locationRank)
                    {
                        sb.Append("(")
                            .Append(locationRank.rankType)
                            .Append(",")
                            .Append(locationRank.equipmentCategoryGuid)
                            .Append(",")
                            .Append(locationRank.startPeriod)
                            .Append(",")
                            .Append(locationRank.endPeriod)
                            .Append(")");
                    }
                }

                isFirst = true;
            }

            return sb.ToString();
        }
    }


    /// <summary>
    /// One sort criterion. Data is a GeoPosition for POSITION, a LocationRank for RANK, and null
    /// for GUID.
    /// </summary>
    public class SortParam
    {
        public SortParam(SortBy descriptor, object data, bool orderAsc)
        {
            this.Descriptor = descriptor;
            this.Data = data;
            this.OrderAsc = orderAsc;
        }

        public SortBy Descriptor { get; set; }
        public Object Data { get; set; }
        public bool OrderAsc { get; set; }


        /// <summary>
        /// Maps each enum value to the lowercase name used in the query, matching the Description
        /// attributes. It throws for any value outside the three members, such as an out-of-range
        /// cast int.
        /// </summary>
        public static string GetDescriptorString(SortBy e)
        {
            if (e == SortBy.GUID) { return "guid"; }
            else if (e == SortBy.POSITION) { return "position"; }
            else if (e == SortBy.RANK) { return "rank"; }
            else throw new ArgumentOutOfRangeException(nameof(e));
        }


        /// <summary>
        /// Ascending maps to "+" and descending to "-". Sort.ToString url-encodes this sign before
        /// writing it.
        /// </summary>
        public string GetOrderOperator() => OrderAsc ? "+" : "-";


        public enum SortBy
        {
            [Description("guid")]
            GUID,
            [Description("position")]
            POSITION,
            [Description("rank")]
            RANK
        }
    }
}
