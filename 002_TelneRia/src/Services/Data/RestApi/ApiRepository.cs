using System.Threading.Tasks;
using Telneria.Models.Api;
using Telneria.Models.Api.DeviceModels;
using Telneria.Models.Api.Subscriptions;
using Telneria.Services.Data.RestApi.network;

namespace Telneria.Services.Data.RestApi
{
    /// <summary>
    /// Every call the app makes to the back-end, on the addresses UriGenerator builds.
    /// </summary>
    public static partial class ApiRepository
    {
        #region Users

        /// <summary>Sets one of the current user's agreement flags (privacyPolicyOK, termsOfServiceOK).</summary>
        public static Task<ApiResponse<User>> AcceptUserAgreement(string flag) =>
            ApiService.Put<User>(UriGenerator.GetCurrentUserUrl() + flag + "=true&");

        public static Task<ApiResponse<User>> PutUserCurrentCredentials(Credentials credentials) =>
            ApiService.Put<User>(UriGenerator.PutUserCurrentCredentialsUrl(), credentials);

        public static Task<ApiResponse<User>> PatchCurrentUser(JsonPatch patch) =>
            ApiService.Patch<User>(UriGenerator.GetCurrentUserUrl(), patch);

        #endregion

        #region Subscriptions

        public static Task<ApiResponse<Subscription[]>> GetSubscribedServices() =>
            ApiService.Get<Subscription[]>(UriGenerator.GetSubscriptionServices());

        public static Task<ApiResponse<ServiceInstancesCollection>> GetSubscribedServicesByProductCode(
            ServiceInstanceFilter filter) =>
            ApiService.Get<ServiceInstancesCollection>(UriGenerator.GetSubscriptionService(filter));

        #endregion

        #region Devices

        /// <summary>Takes the device with its code and PIN into the user's company.</summary>
        public static Task<ApiResponse<TelemetryDevice>> ReclaimDevice(DeviceReclaim reclaim) =>
            ApiService.Post<TelemetryDevice>(UriGenerator.GetDeviceReclaimUrl(), reclaim);

        #endregion
    }
}
