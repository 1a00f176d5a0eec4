using System.Threading.Tasks;
using Telneria.Models.Api.Subscriptions;
using Telneria.Services.Data.RestApi.network;

namespace Telneria.Services.Data.RestApi
{
    public static partial class ApiRepository
    {
        #region Subscriptions

        /// <summary>Activates the plan on the instances (an order to pay, or a trial that starts now).</summary>
        public static Task<ApiResponse<ActivationResponse>> PostSubscriptionActivation(string productCode,
            ActivationOrCancellationRequest request) =>
            ApiService.Post<ActivationResponse>(UriGenerator.GetSubscriptionServiceActivate(productCode), request);

        public static Task<ApiResponse<CancellationRequestStatus>> PostSubscriptionCancellation(string productCode,
            ActivationOrCancellationRequest request) =>
            ApiService.Post<CancellationRequestStatus>(UriGenerator.GetSubscriptionServiceCancel(productCode), request);

        /// <summary>The device's service: its plan and the plans it may take (trials among them).</summary>
        public static Task<ApiResponse<ServiceInstance>> GetDevicePlans(string deviceGuid) =>
            ApiService.Get<ServiceInstance>(UriGenerator.GetDevicesPlan(deviceGuid));

        /// <summary>The same, read on the services side (the device's subscription status).</summary>
        public static Task<ApiResponse<ServiceInstance>> GetSubscriptionDevicePlans(string deviceGuid) =>
            ApiService.Get<ServiceInstance>(UriGenerator.GetSubscriptionsServicesPlan(deviceGuid));

        #endregion
    }
}
