using System.Collections.Generic;
using System.Threading.Tasks;
using Telneria.Models.Api;
using Telneria.Models.Api.LocationsModels;
using Telneria.Services.Data.RestApi.network;

namespace Telneria.Services.Data.RestApi
{
    public static partial class ApiRepository
    {
        /// <summary>Header naming the optional parts each listed location should carry ("sales,statistics").</summary>
        public const string FIELDS_HEADER = "X-Fields";

        #region Locations

        /// <param name="headers">parts to add to each location, e.g. {"sales,statistics"}; null for none</param>
        public static Task<ApiResponse<PagingList<Location>>> GetLocations(string[] headers, LocationFilter.Map filter) =>
            headers == null || headers.Length == 0
                ? ApiService.Get<PagingList<Location>>(UriGenerator.GetLocationsUrl(filter))
                : ApiContentService.Send<PagingList<Location>>(System.Net.Http.HttpMethod.Get, UriGenerator.GetLocationsUrl(filter), null,
                    new KeyValuePair<string, string>(FIELDS_HEADER, string.Join(",", headers)));

        public static Task<ApiResponse<Location>> GetLocation(string guid) =>
            ApiService.Get<Location>(UriGenerator.GetLocationUrl(guid));

        /// <summary>Changes contacts, address or position; the answer is the location as it now is.</summary>
        public static Task<ApiResponse<Location>> UpdateLocationInfo(string guid, LocationPatch patch) =>
            ApiService.Patch<Location>(UriGenerator.GetLocationUrl(guid), patch);

        public static Task<ApiResponse<object>> DeleteLocation(string guid) =>
            ApiService.Delete<object>(UriGenerator.GetLocationUrl(guid));

        public static Task<ApiResponse<SimpleList<LocationType>>> GetLocationTypes() =>
            ApiService.Get<SimpleList<LocationType>>(UriGenerator.GetLocationsTypeUrl());

        /// <summary>Hands the location over to the customer the transfer names.</summary>
        public static Task<ApiResponse<LocationsTransfer>> PutLocationTransfer(string guid, LocationsTransfer transfer) =>
            ApiService.Put<LocationsTransfer>(UriGenerator.GetLocationTransfer(guid), transfer);

        /// <summary>Stores the search; its guid is then the filterGuid of GetLocations.</summary>
        public static Task<ApiResponse<Models.Api.Filters.LocationFilter>> PostLocationFilter(Models.Api.Filters.LocationFilter filter) =>
            ApiService.Post<Models.Api.Filters.LocationFilter>(UriGenerator.LocationsFilter(), filter);

        #endregion
    }
}
