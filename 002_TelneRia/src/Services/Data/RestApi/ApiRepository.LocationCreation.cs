using System.Threading.Tasks;
using Telneria.Models.Api.LocationsModels;
using Telneria.Services.Data.RestApi.network;

namespace Telneria.Services.Data.RestApi
{
    public static partial class ApiRepository
    {
        #region Association process

        /// <summary>Creates a location (POST v7/locations); the answer is the location made.</summary>
        public static Task<ApiResponse<Location>> CreateLocation(LocationCreation creation) =>
            ApiService.Post<Location>(UriGenerator.GetLocationsUrl(new LocationFilter.Map()), creation);

        #endregion
    }
}
