/*
 * Code-behind for the screen that lists all equipments and devices. It wraps the received
 * discovery view model in its own view model and uses that as the binding context. It forwards
 * list appearing and selection events to that view model. It reruns the search with the search bar
 * text and a fresh request id when the page appears, the text changes or the search button is
 * pressed. Scanning a QR code fills the search bar.
 */
using System;
using System.Reactive.Subjects;
using DynamicData;
using DynamicData.Binding;
using Telneria.Helpers;
using Telneria.Models;
using Telneria.ViewModels;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Telneria.Pages.Discovery
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AllEquipmentPage : ContentPage
    {
        /// <summary>
        // L'escena on es mostren tots els equipaments i dispositius disponibles.
        /// </summary>
        readonly private AllEquipmentViewModel viewModel;
        public AllEquipmentPage(DiscoveryPageViewModel viewModel)
        {
            // The binding context is set before InitializeComponent, so the XAML bindings resolve
            // against the new view model from the start.
            BindingContext = this.viewModel = new AllEquipmentViewModel(viewModel);
            InitializeComponent();
            ContentPageHelper.SetFullScreenMode(this, true);
            EquipmentsAndDevicesListView.ItemAppearing += this.viewModel.OnListDeviceOrEquipmentsAppearing;
            // The selection is cleared after handling, so tapping the same item again raises the
            // event again.
            EquipmentsAndDevicesListView.ItemSelected += (a, b) => { this.viewModel.OnItemSelected(a, b); EquipmentsAndDevicesListView.SelectedItem = null; };
        }
        private void OnSearchButtonPressed(object sender, EventArgs e)
        {
            CommonHelper.ManageDoubleClick(() =>
            {
                viewModel.SearchDevice(SearchBar.Text, viewModel.getRequestId());
            });

        }
        private void OnScanButtonPressed(object sender, EventArgs e)
        {
            CommonHelper.ManageDoubleClick(() =>
            {
                CommonHelper.LaunchQrCodeScanner((code) =>
                {
                    SearchBar.Text = code;
                }, false);
            });
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The search runs on every appearance, including when returning to this page.
            viewModel.SearchDevice(SearchBar.Text, viewModel.getRequestId());
        }
        private void OnBackButtonPressed(object sender, EventArgs e)
        {
            CommonHelper.ManageDoubleClick(() =>
            {
                App.NavigationService.GoBack();
            });
        }
        protected override bool OnBackButtonPressed()
        {
            App.NavigationService.GoBack();
            // Returning true marks the press as handled, so the default back behaviour does not
            // also run after GoBack.
            return true;
        }

        private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            viewModel.SearchDevice(SearchBar.Text, viewModel.getRequestId());
        }
    }
}
