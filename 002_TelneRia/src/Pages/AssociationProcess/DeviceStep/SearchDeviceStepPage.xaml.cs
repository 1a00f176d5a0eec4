/*
 * Lets the user find a device by typing in a search bar or scanning a QR code. Searching,
 * filtering and loading the list are left to a SearchDeviceStepViewModel that wraps the step view
 * model passed in. Each search path sets the filter from the text and then reloads the list with
 * the view model's request id. IsClickEnabled is shared by the scan handler and OnAppearing, so no
 * reload on appearing happens while a scan is in progress.
 */
using System;
using Telneria.Helpers;
using Telneria.Models.Api.DeviceModels;
using Telneria.Templates.ValbeVan;
using Telneria.ViewModels.AssociationProcess;
using ReactiveUI;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Pages.AssociationProcess.DeviceStep
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchDeviceStepPage
    {
        private readonly SearchDeviceStepViewModel viewModel;

        /// <summary>
        /// Creates an instance of the search device step page
        /// </summary>
        public SearchDeviceStepPage(DeviceStepViewModel viewModel)
        {
            // The wrapper view model is created and made the binding context before the XAML is
            // loaded.
            BindingContext = this.viewModel = new SearchDeviceStepViewModel(viewModel);
            InitializeComponent();
            DevicesListView.ItemAppearing += this.viewModel.OnListItemAppearing;
            DevicesListView.ItemSelected += (sender, e) =>
            {
                this.viewModel.OnItemSelected(sender, e);
                // ItemSelected fires only when the selection changes, so clearing it after
                // handling lets the same row be tapped again.
                DevicesListView.SelectedItem = null;
            };
            ContentPageHelper.SetFullScreenMode(this, true);
        }
        
        private void OnSearchButtonPressed(object sender, EventArgs e)
        {
            CommonHelper.ManageDoubleClick(() =>
            {
                viewModel.SetFilter(SearchBar.Text);
                viewModel.ReloadList(viewModel.getRequestId());
            });
        }
        
        private void OnScanButtonPressed(object sender, EventArgs e)
        {
            CommonHelper.ManageDoubleClick(async () =>
            {
                if (!viewModel.IsClickEnabled)
                {
                    return;
                }
                // While this is false, a second scan is refused and OnAppearing skips its reload.
                viewModel.IsClickEnabled = false;
                await CommonHelper.LaunchQrCodeScanner((code) => {
                    SearchBar.Text = code;
                    viewModel.SetFilter(code);
                    viewModel.ReloadList(viewModel.getRequestId());
                }, false);
                viewModel.IsClickEnabled = true;
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (viewModel.IsClickEnabled)
            {
                viewModel.ReloadList(viewModel.getRequestId());
            }
        }
        
        private void OnCloseProcess(object sender, EventArgs e)
        {
            CommonHelper.ManageDoubleClick(async () =>
            {
                await viewModel.processViewModel.Process.CloseProcess();
            });
        }

        private void OnBackButtonPressed(object sender, EventArgs e)
        {
            CommonHelper.ManageDoubleClick(() =>
            {
                App.NavigationService.GoBack(1, true);
            });
        }

        protected override bool OnBackButtonPressed()
        {
            // The hardware back button uses the same navigation as the on-screen one. Returning
            // true marks the press as handled.
            OnBackButtonPressed(null, null);
            return true;
        }
        private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            // This runs on every text change, so the list reloads on each keystroke.
            viewModel.SetFilter(SearchBar.Text);
            viewModel.ReloadList(viewModel.getRequestId());
        }
    }
}
