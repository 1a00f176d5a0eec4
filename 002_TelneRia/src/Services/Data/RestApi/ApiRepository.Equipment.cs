using System;
using System.Threading.Tasks;
using Telneria.Helpers;
using Telneria.Models.Api;
using Telneria.Models.Api.EquipmentModels;
using Telneria.Models.Api.EquipmentModels.EquipmentSections;
using Telneria.Models.Api.Sales;
using Telneria.Services.Data.RestApi.network;

namespace Telneria.Services.Data.RestApi
{
    public static partial class ApiRepository
    {
        #region Equipment

        public static Task<ApiResponse<Equipment>> GetEquipment(string guid) =>
            ApiService.Get<Equipment>(UriGenerator.GetEquipmentUrl(guid));

        public static Task<ApiResponse<PagingList<Equipment>>> GetEquipment(EquipmentFilter.Map filter) =>
            ApiService.Get<PagingList<Equipment>>(UriGenerator.GetEquipmentUrl(filter));

        /// <summary>The equipment installed at filter.locationGuid, one page (offset, limit).</summary>
        public static Task<ApiResponse<PagingList<Equipment>>> GetLocationEquipment(EquipmentFilter.Map filter) =>
            ApiService.Get<PagingList<Equipment>>(UriGenerator.GetLocationsEquipmentUrl(filter));

        /// <summary>Creates the equipment and, with firstInstallation, installs it at that location.</summary>
        public static Task<ApiResponse<Equipment>> CreateEquipment(EquipmentCreation creation) =>
            ApiService.Post<Equipment>(UriGenerator.UrlFromRestApiPath("equipment"), creation);

        /// <summary>Changes the equipment's core ("/core/name", "/core/customerCode"...).</summary>
        public static Task<ApiResponse<Equipment>> UpdateEquipment(string guid, JsonPatch patch) =>
            ApiService.Patch<Equipment>(UriGenerator.GetEquipmentUrl(guid), patch);

        public static Task<ApiResponse<object>> DeleteEquipment(string guid) =>
            ApiService.Delete<object>(UriGenerator.GetDeleteEquipmentUrl(guid));

        public static Task<ApiResponse<EquipmentNews>> GetEquipmentNews(string guid) =>
            ApiService.Get<EquipmentNews>(UriGenerator.GetEquipmentNewsUrl(guid));

        /// <param name="withCustomInfo">with the company's own names and images of the models</param>
        public static Task<ApiResponse<SimpleList<EquipmentModel>>> GetEquipmentModels(bool withCustomInfo = false) =>
            ApiService.Get<SimpleList<EquipmentModel>>(UriGenerator.GetEquipmentModels(withCustomInfo));

        /// <summary>Moves the equipment (with moveLinked, everything sharing its device) to a location.</summary>
        public static Task<ApiResponse<EquipmentInstallation>> PutEquipmentInstallation(string guid,
            EquipmentInstallationCreation installation) =>
            ApiService.Put<EquipmentInstallation>(UriGenerator.GetCurrentEquipmentInstallation(guid), installation);

        public static Task<ApiResponse<object>> PutThermostatModel(string guid, ThermostatSetup setup) =>
            ApiService.Put<object>(UriGenerator.GetEquipmentThermostatModel(guid), setup);

        public static Task<ApiResponse<SectionItemListContent>> GetEquipmentSection(string guid, string sectionGuid) =>
            ApiService.Get<SectionItemListContent>(UriGenerator.GetEquipmentSection(guid, sectionGuid));

        public static Task<ApiResponse<StockLevel>> GetStockLevelData(string guid) =>
            ApiService.Get<StockLevel>(UriGenerator.GetStockLevelUrl(guid));

        public static Task<ApiResponse<StockLevel>> UpdateStockLevelData(string guid, JsonPatch patch) =>
            ApiService.Patch<StockLevel>(UriGenerator.GetStockLevelUrl(guid), patch);

        #endregion

        #region Products

        public static Task<ApiResponse<Planogram>> GetEquipmentPlanogram(string guid) =>
            ApiService.Get<Planogram>(UriGenerator.GetEquipmentPlanogram(guid));

        public static Task<ApiResponse<Planogram>> PatchEquipmentPlanogram(string guid, JsonPatch patch) =>
            ApiService.Patch<Planogram>(UriGenerator.GetEquipmentPlanogram(guid), patch);

        public static Task<ApiResponse<SimpleList<Recipe>>> GetRecipes() =>
            ApiService.Get<SimpleList<Recipe>>(UriGenerator.GetRecipesUrl());

        #endregion

        #region Sales

        /// <summary>Sales per product from start (inclusive) to end (exclusive; none: up to now).</summary>
        public static Task<ApiResponse<BrandSales>> GetEquipmentSales(string guid, DateTime? start, DateTime? end,
            SalePeriod.TimeGranularity granularity) =>
            ApiService.Get<BrandSales>(UriGenerator.GetEquipmentSales(guid, QueryDate(start), QueryDate(end), granularity));

        /// <summary>How the equipment ranks by rankType ("sales") since start among the domain's equipment.</summary>
        public static Task<ApiResponse<Rank>> GetEquipmentRank(string guid, DateTime start, RankType.Domain domain,
            string rankType) =>
            ApiService.Get<Rank>(UriGenerator.GetEquipmentRank(guid, QueryDate(start), domain, rankType));

        #endregion

        /// <summary>A date as the query sends it: ISO 8601 with its offset, escaped once by ToSendIso8601Zoned ('+' would read as ' ').</summary>
        private static string QueryDate(DateTime? date) =>
            date == null ? null : ((DateTime)date).ToSendIso8601Zoned();
    }
}
