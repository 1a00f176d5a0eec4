/*
 * Code half of the page that configures one SC4 Direct input. The given view model is its binding
 * context and is loaded again each time the page appears. Picker changes are forwarded to the view
 * model's matching On...Changed methods. When the view model has a HaccpStepViewModel, switching
 * HACCP on recentres the scroll bar and choosing a content type fills that content type's limits.
 * Close and back both end in calls to the process or to navigation.
 */
using System;
using Telneria.Helpers;
using Telneria.ViewModels.AssociationProcess.SC4Direct;
using Xamarin.Forms;

namespace Telneria.Pages.AssociationProcess.DeviceStep.SC4.InputConfiguration
{
    /// <summary>
    /// Configuration of one SC4 Direct input (the UI is built in InputConfigurationStepPage.xaml.cs).
    /// </summary>
    public partial class InputConfigurationStepPage
    {
        private readonly InputConfigurationStepViewModel viewModel;

        public InputConfigurationStepPage(InputConfigurationStepViewModel viewModel)
        {
            BindingContext = this.viewModel = viewModel;
            InitializeComponent();
            // The minimum temperature unit text is taken from the app setting once, when the page
            // is built, and is not bound.
            MinTempUnit.Text = AppSettingsHelper.TemperatureUnitOfMeasureText;
            ContentPageHelper.SetFullScreenMode(this, true);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Load runs on every appearance, not only the first, so coming back to this page from
            // a later one loads the view model again.
            await viewModel.Load();
        }

        private void OnDataAcquisitionIndexChangedIndexChanged(object sender, EventArgs e) => viewModel.OnDataAcquisitionChanged();

        private void OnEquipmentIndexChanged(object sender, EventArgs e) => viewModel.OnEquipmentChanged();

        private void OnDiagnosticIndexChangedIndexChanged(object sender, EventArgs e) => viewModel.OnDiagnosticChanged();

        /// <summary>
        /// Turning HACCP on shows the limits; the bar is centred on them.
        /// </summary>
        private void OnHaccpSwitchToggled(object sender, ToggledEventArgs e)
        {
            // Only switching on while a HACCP view model exists moves the scroll bar. Switching
            // off leaves it where it is.
            if (e.Value && viewModel.HaccpStepViewModel != null)
            {
                ScrollBar.GoToMid();
            }
        }

        /// <summary>
        /// A content type brings its default limits.
        /// </summary>
        private void OnContentTypeSelected(object sender, EventArgs e)
        {
            if (sender is Picker picker && viewModel.HaccpStepViewModel != null)
            {
                // The picker's SelectedIndex is passed as it is. A Picker reports -1 when nothing
                // is selected.
                viewModel.HaccpStepViewModel.FillContentTypeLimits(picker.SelectedIndex);
            }
        }

        private void OnCloseProcess(object sender, EventArgs e)
        {
            CommonHelper.ManageDoubleClick(async () => await viewModel.process.CloseProcess());
        }

        private void OnBackButtonPressed(object sender, EventArgs e)
        {
            CommonHelper.ManageDoubleClick(async () => await App.NavigationService.GoBack(1, true));
        }

        protected override bool OnBackButtonPressed()
        {
            OnBackButtonPressed(null, null);
            // Returning true marks the hardware back press as handled, so only the GoBack above
            // runs.
            return true;
        }
    }
}
