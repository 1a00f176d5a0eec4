using Telneria.Helpers;
using Telneria.Pages.PrivacyPolicy;
using Telneria.Pages.TermsOfService;

namespace Telneria
{
    /// <summary>Account pages opened from anywhere in the app.</summary>
    public partial class App
    {
        /// <summary>
        /// Opens the scanner; the device code and PIN read from the challenge go to the sign-up
        /// form on top of the stack.
        /// </summary>
        public static void GoToQR()
        {
            CommonHelper.ManageDoubleClick(() =>
            {
                CommonHelper.LaunchQrCodeScanner(qrContent =>
                {
                    if (NavigationService.GetCurrentPage()?.BindingContext is ViewModels.UserViewModel userViewModel)
                    {
                        userViewModel.SerialNumberDevice = CommonHelper.GetDeviceCodeFromChallenge(qrContent);
                        userViewModel.PinUnlock = CommonHelper.GetDevicePinFromChallenge(qrContent);
                    }
                }, true);
            });
        }

        /// <summary>The privacy policy, to read only.</summary>
        public static void GoToPrivacyPolicy()
        {
            CommonHelper.ManageDoubleClick(async () =>
                await NavigationService.NavigateAsync(new PrivacyPolicyPage(true), true));
        }

        /// <summary>The terms of service, to read only.</summary>
        public static void GoToTermsOfService()
        {
            CommonHelper.ManageDoubleClick(async () =>
                await NavigationService.NavigateAsync(new TermsOfServicePage(true), true));
        }
    }
}
