/*
 * Runs a two-step recovery flow. Step one sends the entered email to ApiRepository.RecoverUser and
 * on success shows the second layout. Step two sends the OTP code, password and username to
 * ApiRepository.ConsumeOtp. The forgotUsernamePasswordPage field holds the current step: the next
 * command reads it, and the back command resets it. Invalid input calls genericCallback with null,
 * while request failures set error properties for the view.
 */
using System;
using Telneria.Helpers;
using Telneria.Services.Data.RestApi;
using Telneria.ViewModels;
using Xamarin.Forms;

namespace Telneria.Pages.ForgotUsernamePassword
{
    public class ForgotUsernamePasswordViewModel : UserViewModel
    {
        public ForgotUsernamePasswordViewModel(Mode mode, Action<Object> data) : base(mode, data)
        {
            NextForgotUsernamePasswordCommand = new Command(NextForgotUsername);
            BackForgotUsernamePasswordCommand = new Command(BackForgotUsername);
        }

        public Command NextForgotUsernamePasswordCommand { get; set; }
        public Command BackForgotUsernamePasswordCommand { get; set; }

        private bool isSecondStackLayoutVisible = false;
        public bool IsSecondStackLayoutVisible
        {
            get => isSecondStackLayoutVisible;
            set => SetValue(ref isSecondStackLayoutVisible, value);
        }

        /// <summary>
        /// Step counter: 1 is the email step and 2 the OTP and password step. Only
        /// SecondForgotUsernamePage raises it, and only BackForgotUsername lowers it.
        /// </summary>
        private int forgotUsernamePasswordPage = 1;
        private bool isFirstStackLayoutVisible = true;
        public bool IsFirstStackLayoutVisible
        {
            get => isFirstStackLayoutVisible;
            set => SetValue(ref isFirstStackLayoutVisible, value);
        }

        private string otpCode = string.Empty;
        public string OtpCode
        {
            get => otpCode;
            set => SetValue(ref otpCode, value);
        }
        
        /// <summary>
        /// This is computed from OtpCodeError and has no notification of its own, so the
        /// OtpCodeError setter raises it.
        /// </summary>
        public bool HasOtpCodeError => !string.IsNullOrEmpty(OtpCodeError);

        private string otpCodeError = string.Empty;
        public string OtpCodeError
        {
            get => otpCodeError;
            set
            {
                SetValue(ref otpCodeError, value);
                OnPropertyChanged(nameof(HasOtpCodeError));
            }
        }

        private async void NextForgotUsername()
        {
            // Errors are cleared first so that messages from an earlier attempt do not remain.
            ClearErrors();
            switch (forgotUsernamePasswordPage)
            {
                case 1:
                    if (IsEmailDataValid() == false)
                    {
                        // Invalid input returns before any request is made and passes null to the
                        // callback.
                        genericCallback.Invoke(null);
                        return;
                    }

                    CanSubmit = false;
                    // Only a null Error counts as success. Any other result shows the same generic
                    // message under the email field.
                    if ((await ApiRepository.RecoverUser(Email)).Error == null)
                    {
                        SecondForgotUsernamePage();
                    }
                    else
                    {
                        EmailError = TranslationHelper.Translate("generic_error");
                    }
                    CanSubmit = true;
                    break;
                case 2:
                    EndForgotUsernamePage();
                    break;
            }
        }

        private void BackForgotUsername()
        {
            // Returns to the email step but keeps the entered values.
            IsSecondStackLayoutVisible = false;
            IsFirstStackLayoutVisible = true;
            IsBackButtonVisible = false;
            forgotUsernamePasswordPage = 1;
        }

        private void SecondForgotUsernamePage()
        {
            IsFirstStackLayoutVisible = false;
            IsSecondStackLayoutVisible = true;
            IsBackButtonVisible = true;

            var textToSplit = TranslationHelper.Translate("parametrized_verify_code_sent_description");
            // The placeholder is located by its first "0", so the translated text must contain "0"
            // at index 2 or later, or Substring throws. For example, with "0" at index 20, part 1
            // is characters 0 to 17 with backslashes removed plus a colon, and part 2 starts at
            // index 24.
            var firstNumberIndex = textToSplit.IndexOf("0");

            VerifyCodeSentDescriptionPart1 = textToSplit.Substring(0, firstNumberIndex - 2).Replace("\\", "") + ":";
            VerifyCodeSentDescriptionPart2 = textToSplit.Substring(firstNumberIndex + 4);

            forgotUsernamePasswordPage = 2;
        }

        private async void EndForgotUsernamePage()
        {
            if (IsPasswordDataValid() == false)
            {
                genericCallback.Invoke(null);
                return;
            }

            CanSubmit = false;
            var response = await ApiRepository.ConsumeOtp(OtpCode, Password, Username);

            if (response.Error == null)
            {
                // Navigation back happens before the callback, which then receives the username
                // and password as a tuple.
                await App.NavigationService.GoBack(1u, true);
                genericCallback.Invoke(new Tuple<string, string>(Username, Password));
            }
            else if (response.Error.isInvalidOTP())
            {
                OtpCodeError = TranslationHelper.Translate("generic_wrong_otp");
            }
            else if (response.Error.isInvalidUsername())
            {
                UsernameError = TranslationHelper.Translate("vebox_auth_user_short");
            }
            else
            {
                // Errors other than an invalid OTP or an invalid username are shown under the
                // repeated password field.
                PasswordRepeatError = TranslationHelper.Translate("generic_error");
            }

            CanSubmit = true;
        }

        /// <summary>
        /// Declared with new, so it hides the base method rather than overriding it. A call made
        /// through a UserViewModel reference does not clear OtpCodeError.
        /// </summary>
        public new void ClearErrors()
        {
            base.ClearErrors();
            OtpCodeError = string.Empty;
        }
    }
}
