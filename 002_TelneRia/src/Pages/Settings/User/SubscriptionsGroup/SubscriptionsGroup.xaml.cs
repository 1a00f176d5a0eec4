/*
 * Shows one subscription's service instances. Tapping an item opens its details page, and focusing
 * the search bar or pressing the filter button opens the filters page through the view model.
 * Every handler runs inside CommonHelper.ManageDoubleClick. The hardware back button uses the same
 * navigation-service back path as the on-screen button.
 */
using System;
using Telneria.Helpers;
using Telneria.Models.Api;
using Telneria.Models.Api.Subscriptions;
using Telneria.Pages.Settings.User.SubscriptionsDetails;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Telneria.Pages.Settings.User.SubscriptionsGroup
{
    public partial class SubscriptionsGroup : ContentPage
    {
        public SubscriptionsGroup(Subscription subscription)
        {
            // The view model is set before InitializeComponent, so the XAML bindings are created
            // with it already in place.
            BindingContext = ViewModel = new SubscriptionsGroupViewModel(subscription);
            InitializeComponent();
            ContentPageHelper.SetFullScreenMode(this, true);
        }

        private SubscriptionsGroupViewModel ViewModel { get; }

        private void OnProductSelected(object sender, SelectedItemChangedEventArgs e)
        {
            CommonHelper.ManageDoubleClick(() =>
            {
                if (e.SelectedItem is ServiceInstance serviceInstance)
                    App.NavigationService.NavigateAsync(new SubscriptionDetails(new[] {serviceInstance}));

                // Clearing the selection lets the same row be tapped again. This raises the event
                // with a null item, which the type check skips.
                List.SelectedItem = null;
            });
        }

        private void OnBackButtonPressed(object sender, EventArgs e)
        {
            CommonHelper.ManageDoubleClick(() => { App.NavigationService.GoBack(); });
        }

        protected override bool OnBackButtonPressed() // Bouton physique Android
        {
            OnBackButtonPressed(null, null);
            // Returning true stops the platform's default back handling, so going back happens
            // only through App.NavigationService.
            return true;
        }

        private void OnFocusedSearchBar(object sender, EventArgs e)
        {
            CommonHelper.ManageDoubleClick(() => ViewModel.StartFiltersPage());
        }

        private void OnFilterButtonPressed(object sender, EventArgs e)
        {
            CommonHelper.ManageDoubleClick(() => ViewModel.StartFiltersPage());
        }

        protected override void OnAppearing()
        {
            // This runs every time the page appears, including on return from the details or
            // filters page.
            ViewModel.Refresh();
        }
    }
}
