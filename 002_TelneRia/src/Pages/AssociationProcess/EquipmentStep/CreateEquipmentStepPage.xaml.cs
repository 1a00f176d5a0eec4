/*
 * Drives the screen for creating equipment in the association process, with a
 * CreateEquipmentStepViewModel wrapped around the given EquipmentStepViewModel as its binding
 * context. Equipment is searched when the search button is pressed, when the search bar loses
 * focus, or after a QR scan fills the search bar. Scans set a flag on the view model before the
 * search, so it can tell scanned input from typed input.
 */
using Telneria.Helpers;
using Telneria.ViewModels.AssociationProcess;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Pages.AssociationProcess.EquipmentStep
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreateEquipmentStepPage : ContentPage
    {
        private readonly CreateEquipmentStepViewModel viewModel;

        public CreateEquipmentStepPage(EquipmentStepViewModel equipmentStepViewModel)
        {
            // The view model is set before InitializeComponent, so XAML bindings attach to it as
            // they are created.
            BindingContext = viewModel = new CreateEquipmentStepViewModel(equipmentStepViewModel);
            InitializeComponent();
            ContentPageHelper.SetFullScreenMode(this, true);
        }

        private void OnSearchButtonPressed(object sender, EventArgs e)
        {
            CommonHelper.ManageDoubleClick(() => { viewModel.SearchEquipment(); });
        }

        private void OnUnfocusedSearchBar(object sender, FocusEventArgs e)
        {
            // This call is not wrapped in ManageDoubleClick like the button handlers.
            viewModel.SearchEquipment();
        }

        private void OnScanButtonPressed(object sender, EventArgs e)
        {
            CommonHelper.ManageDoubleClick(() =>
            {
                CommonHelper.LaunchQrCodeScanner(code =>
                {
                    // Trimmed comparison: a scan of "AB12 " while the bar shows "AB12" is ignored,
                    // with no flag or search. A null code does not match here, so it is written to
                    // the bar.
                    if (code != null && code.Trim().Equals(SearchBar.Text?.Trim()))
                    {
                        return;
                    }

                    SearchBar.Text = code;
                    viewModel.codeScanned = true;
                    viewModel.SearchEquipment();
                }, false);
            });
        }

        private void OnClientCodeScanButtonPressed(object sender, EventArgs e)
        {
            CommonHelper.ManageDoubleClick(() =>
            {
                CommonHelper.LaunchQrCodeScanner(code =>
                {
                    if (code != null && code.Trim().Equals(CustomerCode.Text?.Trim()))
                    {
                        return;
                    }

                    // The customer code only gets filled in and flagged; no search follows.
                    CustomerCode.Text = code;
                    viewModel.customerCodeScanned = true;
                }, false);
            });
        }

        private void OnIndexTypeChanged(object sender, EventArgs e)
        {
            viewModel.SetEquipmentTypeSelected(TypeList.SelectedIndex);
        }

        private void OnCloseProcess(object sender, EventArgs e)
        {
            CommonHelper.ManageDoubleClick(() => { viewModel.EquipmentStepViewModel.Process.CloseProcess(); });
        }

        private void OnBackButtonPressed(object sender, EventArgs e)
        {
            CommonHelper.ManageDoubleClick(() => { App.NavigationService.GoBack(1, true); });
        }

        protected override bool OnBackButtonPressed()
        {
            OnBackButtonPressed(null, null);
            // Returning true marks the hardware back press as handled, so only GoBack(1, true)
            // navigates.
            return true;
        }
    }
}
