using System;


namespace Telneria.Models.Api.Filters
{
    /// <summary>
    /// Query parameters for device search; null members are meant to be left out of the query, and
    /// offset with limit page the results.
    /// </summary>
    public class DevicesFilter
    {
        public String code { get; set; }
        public bool? installed { get; set; }
        public String filterGuid { get; set; }
        public int? offset { get; set; }
        public int? limit { get; set; }

    }
}
