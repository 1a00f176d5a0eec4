using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Telneria.Models.Api;
using Telneria.Models.Api.DeviceModels;
using Telneria.Models.Api.EquipmentModels;
using Telneria.Models.Api.Haccp;
using Telneria.Services.Data.RestApi.network;

namespace Telneria.Services.Data.RestApi
{
    /// <summary>
    /// The calls of the HACCP configuration and of the device tests pages.
    /// </summary>
    public static partial class ApiRepository
    {
        #region HACCP configuration

        /// <summary>The content types (product categories, with default limits in Celsius) of an equipment model.</summary>
        public static Task<ApiResponse<SimpleList<EquipmentContentType>>> GetEquipmentContentType(string modelGuid) =>
            ApiService.Get<SimpleList<EquipmentContentType>>(UriGenerator.GetEquipmentContentType(modelGuid));

        /// <summary>The diagnostic types of the same family as typeGuid (the defrost candidates of a probe).</summary>
        public static Task<ApiResponse<SimpleList<DiagnosticType>>> GetDiagnosticTypesTree(string typeGuid) =>
            ApiService.Get<SimpleList<DiagnosticType>>(UriGenerator.GetDiagnosticTypesTree(typeGuid));

        /// <summary>Creates or replaces the HACCP configuration of one probe of the equipment.</summary>
        public static Task<ApiResponse<JSONHaccpConfiguration>> PutSingleHaccpConfiguration(string guid, string diagnosticTypeGuid,
            HaccpSetup setup)
        {
            var content = setup.ToHttpContent();
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json") { CharSet = "utf-8" };
            return ApiContentService.Send<JSONHaccpConfiguration>(HttpMethod.Put,
                UriGenerator.GetSingleHaccpConfiguration(guid, diagnosticTypeGuid), content);
        }

        #endregion

        #region Device tests

        public static Task<ApiResponse<DeviceInstallationTestModel>> GetInstallationTest(string testGuid) =>
            ApiService.Get<DeviceInstallationTestModel>(UriGenerator.GetInstallationTestUrl(testGuid));

        public static Task<ApiResponse<ConsumptionReadingTest>> GetReadingTest(string testGuid) =>
            ApiService.Get<ConsumptionReadingTest>(UriGenerator.GetReadingTestUrl(testGuid));

        public static Task<ApiResponse<ConsumptionReadingTest>> GetFlowmeterTest(string testGuid) =>
            ApiService.Get<ConsumptionReadingTest>(UriGenerator.GetFlowmeterTestUrl(testGuid));

        /// <summary>The certification of a passed installation test, if it has one.</summary>
        public static Task<ApiResponse<TestCertification>> GetTestCertification(string testGuid) =>
            ApiService.Get<TestCertification>(UriGenerator.GetTestCertification(testGuid));

        /// <summary>Certifies the installation test in the name of the logged user.</summary>
        public static Task<ApiResponse<TestCertification>> CertifyInstallationTest(string testGuid) =>
            ApiService.Post<TestCertification>(UriGenerator.GetTestCertification(testGuid));

        #endregion
    }
}
