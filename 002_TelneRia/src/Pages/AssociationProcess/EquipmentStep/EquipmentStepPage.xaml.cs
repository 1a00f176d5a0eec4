/*
 * Code-behind for the equipment step page of an association process, which shows the equipment
 * already associated and lets the user search for, scan or create equipment. The constructor binds
 * the page to its view model and gives the view model a reference back to the page. It then wires
 * the list events and builds the associated-equipment section. Button handlers go through
 * CommonHelper.ManageDoubleClick before calling the view model. Typing, the search button and a QR
 * scan all end in the same SearchEquipment call.
 */
using System;
using System.Collections.Generic;
using Telneria.Helpers;
using Telneria.Models.Api.EquipmentModels;
using Telneria.Services.Data.RestApi;
using Telneria.Services.Data.RestApi.network;
using Telneria.Templates;
using Telneria.ViewModels.AssociationProcess;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Pages.AssociationProcess.EquipmentStep
{
    using Equipment = Telneria.Models.Api.EquipmentModels.Equipment;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EquipmentStepPage : ContentPage
    {
        private readonly EquipmentStepViewModel viewModel;
    
        public EquipmentStepPage(EquipmentStepViewModel viewModel)
        {
            this.viewModel = viewModel;
            BindingContext = this.viewModel;
            this.viewModel.EquipmentStepPage = this;
            InitializeComponent();

            EquipmentListView.ItemAppearing += this.viewModel.OnListItemAppearing;
            // Clearing the selection right after forwarding it lets the same row fire ItemSelected
            // again when tapped a second time.
            EquipmentListView.ItemSelected += (a, b) => { this.viewModel.OnItemSelected(a, b); EquipmentListView.SelectedItem = null; };
            BuildAssociatedEquipmentLayout(viewModel.AssociatedEquipments);
            ContentPageHelper.SetFullScreenMode(this, true);
        }

        /// <summary>
        /// Fetches each associated equipment one at a time, in list order, and adds a template only
        /// when the response is non-null and its model is not flagged dummy. Tapping a template
        /// passes that equipment's core to SetResult.
        /// </summary>
        public async void BuildAssociatedEquipmentLayout(List<EquipmentCore> associatedEquipments)
        {
            // Reload
            EquipmentsContainer.Children.Clear();

            foreach (var assocEq in associatedEquipments)
            {
                ApiResponse<Equipment> response = await ApiRepository.GetEquipment(assocEq.guid);
                if (response.Response != null && response.Response.core.model.dummy == false)
                {
                    
                    EquipmentsContainer.Children.Add(new EquipmentTmp(response.Response, async e => await viewModel.SetResult(response.Response.core)));
                }
            }
            
            // Runs after all fetches, so the section stays hidden when the list is empty or every
            // entry was skipped.
            CurrentEquipmentLayout.IsVisible = EquipmentsContainer.Children.Count > 0;
        }
        
        private void OnSearchButtonPressed(object sender, EventArgs e)
        {
            CommonHelper.ManageDoubleClick(() =>
            {
                viewModel.SearchEquipment(SearchBar.Text, false, true, viewModel.getRequestId());
            });
        }
        
        private void OnScanButtonPressed(object sender, EventArgs e)
        {
            CommonHelper.ManageDoubleClick(() =>
            {
                CommonHelper.LaunchQrCodeScanner(code =>
                {
                    // Shows the scanned code in the search bar before searching with it.
                    SearchBar.Text = code;
                    viewModel.SearchEquipment(code, false, true, viewModel.getRequestId());
                }, false);
            });
        }

        private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            viewModel.SearchEquipment(SearchBar.Text, false, true, viewModel.getRequestId());
        }
        
        private void OnCreateButtonClicked(object sender, EventArgs e)
        {
            CommonHelper.ManageDoubleClick(() =>
            {
                viewModel.AddEquipment();
            });
        }

        private void OnCloseProcess(object sender, EventArgs e)
        {
            CommonHelper.ManageDoubleClick(() =>
            {
                viewModel.Process.CloseProcess();
            });
        }
        
        private void OnBackButtonPressed(object sender, EventArgs e)
        {
            CommonHelper.ManageDoubleClick(() =>
            {
                viewModel.Process.Previous(EquipmentStepViewModel.TAG);
            });
        }
        
        protected override bool OnBackButtonPressed()
        {
            // Returning true stops the platform's default pop, so hardware back follows the same
            // Process.Previous path as the on-screen button.
            OnBackButtonPressed(null, null);

            return true;
        }
    }
}
