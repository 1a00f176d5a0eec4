/*
 * Shows notifications from a view model it creates and binds to, reloading when the page appears
 * or either pull-to-refresh control is pulled, and passing list taps to the view model.
 */
using System;
using Telneria.ViewModels.Notifications;
using Syncfusion.SfPullToRefresh.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Pages.NotificationsCenter
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationsCenterPage
    {
        /// <summary>
        /// Set during selection handling so that the ItemSelected event raised by clearing
        /// SelectedItem returns early.
        /// </summary>
        private bool elementClicked = false;
        private readonly NotificationCenterViewModel vm;

        public NotificationsCenterPage()
        {
            vm = new NotificationCenterViewModel();
            BindingContext = vm;
            InitializeComponent();
            NotificationsListView.ItemSelected += (a, b) =>
            {
                if (elementClicked)
                {
                    return;
                }

                elementClicked = true;
                vm.OnItemSelected(a, b);
                // Clearing the selection lets the same item be tapped again.
                NotificationsListView.SelectedItem = null;
                elementClicked = false;
            };
        }

        protected override void OnAppearing()
        {
            vm.Load();
        }

        private async void OnRefresh(object sender, EventArgs e)
        {
            // The indicator stays on until Load completes.
            PullToRefresh.IsRefreshing = true;
            await vm.Load();
            PullToRefresh.IsRefreshing = false;
        }

        private async void OnRefreshEmpty(object sender, EventArgs e)
        {
            PullToRefreshEmpty.IsRefreshing = true;
            await vm.Load();
            PullToRefreshEmpty.IsRefreshing = false;
        }
    }
}
