/*
 * Shows nearby equipment and devices in a list bound to a NearbyEquipmentViewModel built from the
 * discovery view model. A search runs with the search bar text and a new getRequestId value
 * whenever the page appears, the text changes or the search button is pressed.
 */
using Telneria.Helpers;
using Telneria.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Pages.Discovery
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NearbyEquipmentPage : ContentPage
    {
        private readonly NearbyEquipmentViewModel viewModel;
        public NearbyEquipmentPage(DiscoveryPageViewModel viewModel)
        {
            this.BindingContext = this.viewModel = new NearbyEquipmentViewModel(viewModel);
            InitializeComponent();
            this.EquipmentsAndDevicesListView.ItemAppearing += this.viewModel.OnListDeviceOrEquipmentsAppearing;
            // The selection is cleared after forwarding so the same row can be chosen again.
            // Clearing it raises ItemSelected once more, so OnItemSelected is also called with a
            // null selected item.
            this.EquipmentsAndDevicesListView.ItemSelected += (object a, SelectedItemChangedEventArgs b) => { this.viewModel.OnItemSelected(a, b); this.EquipmentsAndDevicesListView.SelectedItem = null; };
            
        }

        private void OnSearchButtonPressed(object sender, EventArgs e)
        {
                CommonHelper.ManageDoubleClick(() => {
                viewModel.SearchEquipment(SearchBar.Text, viewModel.getRequestId()); });
        }

        private void OnScanButtonPressed(object sender, EventArgs e)
        {
            CommonHelper.ManageDoubleClick(() => {
                // When the scanned code differs from the current text, writing it into the search
                // bar fires SearchBar_TextChanged, which starts a search.
                CommonHelper.LaunchQrCodeScanner((string code) => { SearchBar.Text = code; }, false);
            });
        }

        private void OnBackButtonPressed(object sender, EventArgs e)
        {
            CommonHelper.ManageDoubleClick(() => {
                App.NavigationService.GoBack(1, true);
            });
        }
        protected override bool OnBackButtonPressed()
        {
            App.NavigationService.GoBack(1, true);
            // Returning true marks the hardware back press as handled, so the default page pop
            // does not also run.
            return true;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            viewModel.SearchEquipment(SearchBar.Text, viewModel.getRequestId());
        }

        private void SearchBar_TextChanged(object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            viewModel.SearchEquipment(SearchBar.Text, viewModel.getRequestId());
        }
    }
}
