/*
 * View model for one subscription's page: it copies the subscription's name and descriptions into
 * bindable text properties and keeps a service-instance filter whose product code is pinned to
 * that subscription. Refresh reloads the subscription and then its product subscriptions through
 * that filter. The filters page receives this instance and hands a new filter back through
 * ApplyFilters, which also switches the filter icon.
 */
using Telneria.Models;
using Telneria.Models.Api;
using Telneria.ViewModels;
using Xamarin.Forms;

namespace Telneria.Pages.Settings.User.SubscriptionsGroup
{
    public class SubscriptionsGroupViewModel : SubscriptionsViewModel
    {
        readonly Page _filtersPage;

        public SubscriptionsGroupViewModel(Models.Api.Subscription subscription)
        {
            // Built once and reused, so every StartFiltersPage call shows the same filter page.
            _filtersPage = new SubscriptionsFilters.SubscriptionsFilter(this);
            SetSubscription(subscription);
        }

        string _filterImage = "ic_action_filter";
        public string FilterImage
        {
            get => _filterImage;
            set => SetValue(ref _filterImage, value);
        }

        string _searchedText = string.Empty;
        public string SearchBarText
        {
            get => _searchedText;
            set => SetValue(ref _searchedText, value);
        }

        string _title = string.Empty;
        public string Title
        {
            get => _title;
            set => SetValue(ref _title, value);
        }

        string _subtitle = string.Empty;
        public string Subtitle
        {
            get => _subtitle;
            set => SetValue(ref _subtitle, value);
        }

        string _description = string.Empty;
        public string Description
        {
            get => _description;
            set => SetValue(ref _description, value);
        }

        void SetSubscription(Models.Api.Subscription subscription)
        {
            // A null subscription leaves the current values untouched, including after a failed
            // reload in Refresh.
            if (subscription is null) return;
            Subscription = subscription;
            _serviceInstanceFilter.productCode = Subscription.productCode;

            Title = Subscription.productName;
            Subtitle = Subscription.longDescription;
            // A missing recap shows as empty text.
            Description = Subscription.ProductsRecapDisplay ?? "";
        }

        public async void Refresh()
        {
            // The subscription is reloaded first so the filter's product code is current when the
            // list is fetched.
            SetSubscription(await GetSubscription(Subscription.productCode));
            await GetProductSubscriptions(_serviceInstanceFilter);
        }

        public void StartFiltersPage()
        {
            App.NavigationService.NavigateAsync(_filtersPage, true);
        }

        /// <summary>
        /// This does not fetch anything; the new filter takes effect on the next Refresh.
        /// </summary>
        internal void ApplyFilters(Models.Api.Subscriptions.ServiceInstanceFilter serviceInstanceFilter)
        {
            SearchBarText = serviceInstanceFilter.partialDeviceCode;
            _serviceInstanceFilter = serviceInstanceFilter;
            // The product code is set again because the incoming filter may carry a different one.
            _serviceInstanceFilter.productCode = Subscription.productCode;
            FilterImage = _serviceInstanceFilter.HasOnlyProductCode ? "ic_action_filter" : "ic_action_filter_active";
        }
    }
}
