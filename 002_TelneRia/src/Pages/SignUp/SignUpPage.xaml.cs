/*
 * Code-behind for a sign-up form whose UserViewModel validates the input and reports back through
 * one callback. A null value means a field failed, so the page scrolls to the section holding it.
 * A two-string tuple means success and is passed on to the caller's action. A QR scan fills the
 * device serial and PIN, and taps open the privacy and terms pages, each wrapped in
 * CommonHelper.ManageDoubleClick.
 */
using Telneria.Helpers;
using Telneria.Pages.TermsOfService;
using Telneria.Pages.PrivacyPolicy;
using Telneria.ViewModels;
using System;
using System.Linq;
using Xamarin.Forms;

namespace Telneria.Pages.SignUp
{
    public partial class SignUpPage : ContentPage
    {
        public UserViewModel viewModel;

        public SignUpPage(Action<Tuple<string, string>> action)
        {
            InitializeComponent();

            // The view model calls this with null on a validation error or with a result tuple on
            // success; any other non-null type would throw at the cast.
            Action<object> errorCallback = delegate (object o)
            {
                if (o == null)                //error callback
                {
                    OnCheckFieldError();
                }
                else
                {
                    //success callback
                    action?.Invoke((Tuple<string, string>)o);
                }
            };

            BindingContext = viewModel = new UserViewModel(UserViewModel.Mode.WITH_GENERIC_ACTION, errorCallback);

            // Turns the two characters backslash and n in the label text into real line breaks.
            LblRegistrationDescription.Text = LblRegistrationDescription.Text.Replace(@"\n", "\n");
        }

        private void btnScan_Clicked(object sender, EventArgs e)
        {
            CommonHelper.ManageDoubleClick(() =>
            {
                CommonHelper.LaunchQrCodeScanner((qrContent) =>
                {
                    // Serial and PIN both come from the same scanned string; setting them on the
                    // bound view model updates the form fields.
                    var deviceCode = CommonHelper.GetDeviceCodeFromChallenge(qrContent);
                    var devicePin = CommonHelper.GetDevicePinFromChallenge(qrContent);

                    viewModel.SerialNumberDevice = deviceCode;
                    viewModel.PinUnlock = devicePin;

                }, true);
            });
        }

        private async void OnCheckFieldError()
        {
            // Frames come in layout order: personal data first, credentials second, device third,
            // so at least three are assumed. The checks run in that order, so the topmost faulty
            // section wins; with no error flag set, nothing scrolls.
            var frames = MainStackLayout.Children.Where(x => x is Frame).ToList();

            if (viewModel.HasEmailError || viewModel.HasNameError || viewModel.HasSurnameError || viewModel.HasCompanyNameError)
            {
                //scroll first frame in view
                await ScrollViewItem.ScrollToAsync(0, frames[0].Y, true);
            }
            else if (viewModel.HasUsernameError || viewModel.HasPasswordError)
            {
                //scroll second frame in view
                await ScrollViewItem.ScrollToAsync(0, frames[1].Y, true);
            }
            else if (viewModel.HasSerialNumberError || viewModel.HasPinUnlockError)
            {
                //scroll third frame in view
                await ScrollViewItem.ScrollToAsync(0, frames[2].Y, true);
            }

        }


        private void OnPrivacyPolicyTapped(object sender, EventArgs e)
        {
            CommonHelper.ManageDoubleClick(() =>
            {
                App.NavigationService.NavigateAsync(new PrivacyPolicyPage(true), true);
            });
        }

        private void OnTermsOfServiceTapped(object sender, EventArgs e)
        {
            CommonHelper.ManageDoubleClick(() =>
            {
                App.NavigationService.NavigateAsync(new TermsOfServicePage(true), true);
            });
        }
    }
}
