/*
 * Loads the user's subscriptions and service instances through ApiRepository into observable
 * collections the UI binds to, and posts activation and cancellation requests. Each public
 * operation clears Error, raises IsRefreshing, awaits one repository call, and then either fills a
 * collection and returns the response, or sets Error and returns null. Error comes from the parsed
 * API message, or else a translated generic text. Activation and cancellation count as successful
 * only after ReloadServiceInstance fetches the product's instances again through
 * GetProductSubscriptions and finds the same guid. That reload replaces ProductsInstanceList and
 * stores the match in ServicesInstance.
 */
using Telneria.Helpers;
using Telneria.Models.Api;
using Telneria.Models.Api.Subscriptions;
using Telneria.Services.Data.RestApi;
using Telneria.Services.Data.RestApi.network;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Telneria.ViewModels
{
    public class SubscriptionsViewModel : BaseViewModel
    {
        private bool _isRefreshing;
        protected ObservableCollection<ServiceInstance> _productsInstanceList;
        protected ObservableCollection<Models.Api.Subscription> _subscriptionsList;
        private string _error = string.Empty;
        /// <summary>
        /// Reused across reloads: ReloadServiceInstance overwrites only productCode, so any other
        /// filter fields keep whatever values they already had.
        /// </summary>
        protected ServiceInstanceFilter _serviceInstanceFilter { get; set; } = new ServiceInstanceFilter();

        /// <summary>
        /// Both collections are created here because the load methods call Clear and Add on them
        /// without null checks.
        /// </summary>
        public SubscriptionsViewModel()
        {
            SubscriptionsList = new ObservableCollection<Models.Api.Subscription>();
            ProductsInstanceList = new ObservableCollection<ServiceInstance>();
        }

        public Models.Api.Subscription Subscription { get; set; }
        /// <summary>
        /// Set only by ReloadServiceInstance, to a one-element array holding the freshly reloaded
        /// instance; a failed activation or cancellation leaves the previous value in place.
        /// </summary>
        public ServiceInstance[] ServicesInstance { get; set; }
        public ObservableCollection<Models.Api.Subscription> SubscriptionsList
        {
            get
            {
                return _subscriptionsList;
            }
            set
            {
                SetValue(ref _subscriptionsList, value);
            }
        }

        public ObservableCollection<ServiceInstance> ProductsInstanceList
        {
            get
            {
                return _productsInstanceList;
            }
            set
            {
                SetValue(ref _productsInstanceList, value);
            }
        }

        public bool IsRefreshing
        {
            get => _isRefreshing;
            set => SetValue(ref _isRefreshing, value);
        }

        public bool HasError
        {
            get => !string.IsNullOrEmpty(_error);
        }

        public string Error
        {
            get => _error;
            set
            {
                SetValue(ref _error, value);
                // HasError has no backing field and is derived from _error, so its change has to
                // be raised by hand whenever Error is assigned.
                OnPropertyChanged(nameof(HasError));
            }
        }

        /// <summary>
        /// The list is cleared before the request, so after a failure it is empty rather than
        /// stale. A successful but empty response still returns the empty array, yet it also sets
        /// Error, so HasError is true even though the result is non-null.
        /// </summary>
        public async Task<Models.Api.Subscription[]> GetSubscriptionsList()
        {
            SubscriptionsList.Clear();
            Error = string.Empty;
            IsRefreshing = true;
            var req = await ApiRepository.GetSubscribedServices();
            if (req.Response != null)
            {
                foreach (var item in req.Response)
                {
                    SubscriptionsList.Add(item);
                }

                if (SubscriptionsList.Count == 0)
                    Error = TranslationHelper.Translate("generic_no_subscriptions_found");

                IsRefreshing = false;
                return req.Response;
            }
            else
            {
                Error = req.Error.parsedError?.message ?? TranslationHelper.Translate("generic_error");
                IsRefreshing = false;
                return null;
            }
        }

        /// <summary>
        /// Always reloads the full list first, then returns the first entry whose productCode
        /// matches with an ordinal, case-sensitive comparison. If the load failed, the list is
        /// empty and the method returns null, just as it does when nothing matches.
        /// </summary>
        public async Task<Models.Api.Subscription> GetSubscription(string productCode)
        {
            await GetSubscriptionsList();
            foreach (var subscription in SubscriptionsList)
            {
                if (subscription.productCode.Equals(productCode))
                {
                    return subscription;
                }
            }
            return null;
        }

        /// <summary>
        /// Replaces the contents of ProductsInstanceList with the productInstances of the response;
        /// ReloadServiceInstance depends on this side effect.
        /// </summary>
        public async Task<ServiceInstancesCollection> GetProductSubscriptions(ServiceInstanceFilter filter)
        {
            ProductsInstanceList.Clear();
            Error = string.Empty;
            IsRefreshing = true;
            var req = await ApiRepository.GetSubscribedServicesByProductCode(filter);

            if (req.Response != null)
            {
                foreach (var item in req.Response.productInstances)
                {
                    ProductsInstanceList.Add(item);
                }

                IsRefreshing = false;
                return req.Response;
            }
            else
            {
                Error = req.Error.parsedError?.message ?? TranslationHelper.Translate("generic_error");
                IsRefreshing = false;
                return null;
            }
        }

        public async Task<ActivationResponse> ActivateProducts(ServiceInstance serviceInstance, ActivationOrCancellationRequest o)
        {
            Error = string.Empty;
            IsRefreshing = true;
            var req = await ApiRepository.PostSubscriptionActivation(serviceInstance.productCode, o);
            // The reload runs only if the post returned a response. A post that succeeds but whose
            // reload cannot find the instance still ends in the error branch and returns null.
            bool reloaded = req.Response != null;
            if (reloaded)
                reloaded = await ReloadServiceInstance(serviceInstance);

            if (reloaded)
            {
                IsRefreshing = false;
                return req.Response;
            }
            else
            {
                // The null-conditional on req.Error matters here because this branch is also
                // reached when the post succeeded and only the reload failed. In that case the
                // generic message is the likely fallback.
                Error = req.Error?.parsedError?.message ?? TranslationHelper.Translate("generic_error");
                IsRefreshing = false;
                return null;
            }
        }

        public async Task<CancellationRequestStatus> CancelProductsSubscription(ServiceInstance serviceInstance, ActivationOrCancellationRequest o)
        {
            Error = string.Empty;
            IsRefreshing = true;
            var req = await ApiRepository.PostSubscriptionCancellation(serviceInstance.productCode, o);

            bool reloaded = req.Response != null;
            if (reloaded)
                reloaded = await ReloadServiceInstance(serviceInstance);

            if (reloaded)
            {
                IsRefreshing = false;
                return req.Response;
            }
            else
            {
                Error = req.Error?.parsedError?.message ?? TranslationHelper.Translate("generic_error");
                IsRefreshing = false;
                return null;
            }
        }

        /// <summary>
        /// Unlike the other loaders, this one touches no collection: the plan instance is only
        /// returned to the caller.
        /// </summary>
        public async Task<ServiceInstance> GetDevicePlans(string deviceGuid)
        {
            Error = string.Empty;
            IsRefreshing = true;
            var req = await ApiRepository.GetDevicePlans(deviceGuid);

            if (req.Response != null)
            {
                IsRefreshing = false;
                return req.Response;
            }
            else
            {
                Error = req.Error.parsedError?.message ?? TranslationHelper.Translate("generic_error");
                IsRefreshing = false;
                return null;
            }
        }

        /// <summary>
        /// Looks up the instance by guid in the reloaded product list. GetProductSubscriptions
        /// resets Error and IsRefreshing on its own, and those values are then overridden by the
        /// caller's branch.
        /// </summary>
        private async Task<bool> ReloadServiceInstance(ServiceInstance serviceInstance)
        {
            _serviceInstanceFilter.productCode = serviceInstance.productCode;
            var productsInstaceList = await GetProductSubscriptions(_serviceInstanceFilter);

            if (productsInstaceList != null)
            {
                foreach (ServiceInstance item in productsInstaceList.productInstances)
                {
                    if (item.guid.Equals(serviceInstance.guid))
                    {
                        ServicesInstance = new ServiceInstance[1] { item };

                        return true;
                    }
                }
            }
            return false;
        }
    }
}
