/*
 * Page for the connection step of the association process, bound to the ConnectionStepViewModel it
 * is given. The close button and both back actions, hardware and on-screen, go through that view
 * model's Process. Back is sent to Process.Previous together with the view model's TAG.
 */
using System;
using Telneria.Helpers;
using Telneria.ViewModels.AssociationProcess;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Pages.AssociationProcess.DeviceStep.ConnectionStep
{
    /// <summary>
    /// Shows the BLE connection to the chosen device and the firmware update that may follow.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConnectionStepPage : ContentPage
    {
        private readonly ConnectionStepViewModel viewModel;

        public ConnectionStepPage(ConnectionStepViewModel viewModel)
        {
            // The view model is the binding context from the start, so the XAML bindings read it
            // as soon as InitializeComponent creates them.
            BindingContext = this.viewModel = viewModel;
            InitializeComponent();
            ContentPageHelper.SetFullScreenMode(this, true);
        }

        private void OnCloseProcess(object sender, EventArgs e)
        {
            CommonHelper.ManageDoubleClick(async () => await viewModel.Process.CloseProcess());
        }

        private void OnBackButtonPressed(object sender, EventArgs e)
        {
            // The step is named to Previous by ConnectionStepViewModel.TAG.
            CommonHelper.ManageDoubleClick(async () => await viewModel.Process.Previous(ConnectionStepViewModel.TAG));
        }

        protected override bool OnBackButtonPressed()
        {
            OnBackButtonPressed(null, null);
            // Returning true tells Xamarin.Forms that the hardware back press is handled, so its
            // default pop does not also run. The on-screen back handler runs instead.
            return true;
        }
    }
}
