using System.Threading.Tasks;
using Telneria.Helpers;
using Telneria.Models.Api;
using Telneria.Models.Api.Filters;
using Telneria.Models.Api.Haccp;
using Telneria.Services.Data.RestApi.network;

namespace Telneria.Services.Data.RestApi
{
    public static partial class ApiRepository
    {
        #region Diagnostics

        /// <param name="availableOnCloud">only the types the back-end has data of; null for all</param>
        public static Task<ApiResponse<SimpleList<DiagnosticType>>> GetEquipmentDiagnosticTypes(string guid, bool? availableOnCloud) =>
            ApiService.Get<SimpleList<DiagnosticType>>(UriGenerator.GetEquipmentDiagnosticTypesUrl(guid, availableOnCloud));

        /// <summary>Stores the filter; its guid is then asked for with GetEquipmentDiagnostics.</summary>
        public static Task<ApiResponse<DiagnosticFilter>> PostDiagnosticFilter(DiagnosticFilter filter) =>
            ApiService.Post<DiagnosticFilter>(UriGenerator.DiagnosticFilter(), filter);

        /// <summary>The readings of the equipment the stored filter asks for.</summary>
        public static Task<ApiResponse<SimpleList<Diagnostic>>> GetEquipmentDiagnostics(string guid, string filterGuid) =>
            ApiService.Get<SimpleList<Diagnostic>>(UriGenerator.GetEquipmentDiagnosticsUrl(guid, filterGuid));

        #endregion

        #region HACCP

        public static Task<ApiResponse<SimpleList<JSONHaccpConfiguration>>> GetHaccpConfigurations(string guid) =>
            ApiService.Get<SimpleList<JSONHaccpConfiguration>>(UriGenerator.GetHaccpConfigurationsUrl(guid));

        public static Task<ApiResponse<JSONHaccpConfiguration>> GetSingleHaccpConfiguration(string guid, string diagnosticTypeGuid) =>
            ApiService.Get<JSONHaccpConfiguration>(UriGenerator.GetSingleHaccpConfiguration(guid, diagnosticTypeGuid));

        public static Task<ApiResponse<object>> DeleteSingleHaccpConfiguration(string guid, string diagnosticTypeGuid) =>
            ApiService.Delete<object>(UriGenerator.GetSingleHaccpConfiguration(guid, diagnosticTypeGuid));

        /// <summary>
        /// The probe's readings per hour or day, in unit ("CELSIUS"/"FAHRENHEIT"); without start,
        /// the last 24 hours.
        /// </summary>
        public static Task<ApiResponse<HaccpReport>> GetHaccpReport(string guid, string diagnosticTypeGuid,
            DateUtils.TimeGranularity granularity, System.DateTime? start, System.DateTime? end, string unit) =>
            ApiService.Get<HaccpReport>(UriGenerator.GetHaccpReportUrl(guid, diagnosticTypeGuid, granularity.ToString(),
                QueryDate(start), QueryDate(end), unit));

        #endregion
    }
}
