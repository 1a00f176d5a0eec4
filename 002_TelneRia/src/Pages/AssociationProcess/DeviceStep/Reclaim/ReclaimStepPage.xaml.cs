/*
 * Claim step page whose ReclaimStepViewModel is built here from the device step's view model. The
 * device code and PIN can be typed or filled from a scanned QR challenge. Closing goes through the
 * device step's Process. Back depends on the process mode: in RECLAIM mode it closes the process,
 * and otherwise it navigates back one page.
 */
using System;
using Telneria.Helpers;
using Telneria.ViewModels.AssociationProcess;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Pages.AssociationProcess.DeviceStep.Reclaim
{
    /// <summary>
    /// Claims a device by its code and PIN (typed, or read from the device's QR challenge).
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReclaimStepPage : ContentPage
    {
        private readonly ReclaimStepViewModel viewModel;
        /// <summary>
        /// Kept because closing and the back decision use the device step's Process, which the
        /// reclaim view model is not asked for here.
        /// </summary>
        private readonly DeviceStepViewModel deviceStepViewModel;

        public ReclaimStepPage(DeviceStepViewModel deviceStepViewModel)
        {
            this.deviceStepViewModel = deviceStepViewModel;
            BindingContext = viewModel = new ReclaimStepViewModel(deviceStepViewModel);
            InitializeComponent();
            ContentPageHelper.SetFullScreenMode(this, true);
        }

        private void OnScanButtonPressed(object sender, EventArgs e)
        {
            CommonHelper.ManageDoubleClick(() =>
            {
                // The scanner callback receives the raw challenge. CommonHelper extracts both the
                // code and the PIN from it, and they reach the view model together in one
                // SetChallenge call.
                CommonHelper.LaunchQrCodeScanner(challenge =>
                {
                    viewModel.SetChallenge(CommonHelper.GetDeviceCodeFromChallenge(challenge),
                        CommonHelper.GetDevicePinFromChallenge(challenge));
                }, false);
            });
        }

        private void OnCloseProcess(object sender, EventArgs e)
        {
            CommonHelper.ManageDoubleClick(async () => await deviceStepViewModel.Process.CloseProcess());
        }

        /// <summary>
        /// In reclaim mode this is the first page, so going back closes the process.
        /// </summary>
        private void OnBackButtonPressed(object sender, EventArgs e)
        {
            CommonHelper.ManageDoubleClick(async () =>
            {
                // mode is compared with the RECLAIM value of AssociationProcessViewModel.Mode; any
                // other mode takes the navigation branch.
                if (deviceStepViewModel.Process.mode == AssociationProcessViewModel.Mode.RECLAIM)
                {
                    await deviceStepViewModel.Process.CloseProcess();
                }
                else
                {
                    // Outside RECLAIM mode the page is left through
                    // App.NavigationService.GoBack(1, true), and the process stays open.
                    await App.NavigationService.GoBack(1, true);
                }
            });
        }

        protected override bool OnBackButtonPressed()
        {
            OnBackButtonPressed(null, null);
            // Returning true marks the hardware back press as handled, so only the mode-dependent
            // logic above runs.
            return true;
        }
    }
}
