using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Telneria.Helpers;
using Telneria.Pages;
using Telneria.Pages.ForgotUsernamePassword;
using Telneria.Services.Data.RestApi;
using Telneria.Services.Data.RestApi.network;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Telneria.ViewModels
{
    /// <summary>
    /// The user's own data and what is done with it: the start (position, then the stored login),
    /// the login form, and the other user pages, each in its mode.
    /// </summary>
    public partial class UserViewModel : BaseViewModel
    {
        public enum Mode
        {
            BASE,
            WITH_GENERIC_ACTION,
            COMPANY_ACCOUNT_LIST,
            COMPANY_ACCOUNT_NEW,
            COMPANY_ACCOUNT_EDIT
        }

        private readonly Mode _mode;
        private readonly Action<object> _genericAction;

        private string _username;
        private string _password;
        private string _info;
        private bool _canSubmit = true;

        /// <summary>
        /// Id of the login request in flight; an answer to an older request (or one made before
        /// the page appeared again, which sets -1) is ignored.
        /// </summary>
        public long lastRequest = -1L;

        /// <param name="genericAction">what to do when the start cannot go on (WITH_GENERIC_ACTION)</param>
        public UserViewModel(Mode mode, Action<object> genericAction = null)
        {
            _mode = mode;
            _genericAction = genericAction;

            LoginCommand = new Command(async () => await Login());
            ForgotUsernamePasswordCommand = new Command(() => CommonHelper.ManageDoubleClick(async () =>
                await App.NavigationService.NavigateAsync(new ForgotUsernamePasswordPage(FillCredentials), true)));
            SignUpCommand = new Command(() => CommonHelper.ManageDoubleClick(async () =>
                await CommonFlowDecisors.Login.Get().NextAsync(CommonFlowDecisors.Login.Actions.SIGN_UP)));
            AcceptPrivacyPolicyCommand = new Command(async () => await Accept(UriGenerator.Params.ParamPrivacyPolicyOk,
                CommonFlowDecisors.Login.Actions.PRIVACY_POLICY_ACCEPTED));
            AcceptTermsOfServiceCommand = new Command(async () => await Accept(UriGenerator.Params.ParamTermOfServiceOk,
                CommonFlowDecisors.Login.Actions.TERMS_OF_SERVICE_ACCEPTED));
        }

        public Mode CurrentMode => _mode;

        #region Login

        public string Username
        {
            get => _username;
            set => SetValue(ref _username, value);
        }

        public string Password
        {
            get => _password;
            set => SetValue(ref _password, value);
        }

        /// <summary>The message shown under the login form; null for none.</summary>
        public string Info
        {
            get => _info;
            set
            {
                SetValue(ref _info, value);
                // HasInfo is derived from Info, so its change has to be raised here as well.
                OnPropertyChanged(nameof(HasInfo));
            }
        }

        public bool HasInfo => !string.IsNullOrEmpty(Info);

        /// <summary>False while a login is in flight.</summary>
        public bool CanSubmit
        {
            get => _canSubmit;
            set => SetValue(ref _canSubmit, value);
        }

        public double HeightImageLogo => 120;

        public double HeightFooterLogo => 60;

        public ICommand LoginCommand { get; }

        public ICommand ForgotUsernamePasswordCommand { get; }

        public ICommand SignUpCommand { get; }

        /// <summary>
        /// The start: the phone's position first (without it the app cannot go on), then the login
        /// kept from last time, or the login page.
        /// </summary>
        public async void GetPositionAndLogin()
        {
            // Any exception while getting the position goes to the generic action with that
            // exception, and the start stops there. Without a generic action it just stops.
            try
            {
                GeolocationHelper.MyPosition = await Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.Medium));
            }
            catch (Exception e)
            {
                _genericAction?.Invoke(e);
                return;
            }

            // A position of null also stops the start, and the generic action gets null instead of
            // an exception.
            if (GeolocationHelper.MyPosition == null)
            {
                _genericAction?.Invoke(null);
                return;
            }

            var loggedIn = await Authenticator.Get().LoginWithStoredToken();
            await CommonFlowDecisors.Login.Get().NextAsync(loggedIn
                ? CommonFlowDecisors.Login.Actions.LOGIN_SUCCESS
                : CommonFlowDecisors.Login.Actions.LOGIN_REQUIRED);
        }

        private async Task Login()
        {
            // The user name needs a non-blank character, but the password only has to be
            // non-empty. A password of spaces is therefore sent, and unlike the user name it is
            // never trimmed.
            if (string.IsNullOrWhiteSpace(Username) || string.IsNullOrEmpty(Password))
            {
                Info = TranslationHelper.Translate("generic_mandatory_field");
                return;
            }

            // The clock ticks serve as the request id. A newer login, or lastRequest set back to
            // -1, makes the answer below stale.
            var request = lastRequest = DateTime.UtcNow.Ticks;
            CanSubmit = false;
            Info = null;

            var response = await Authenticator.Get().Login(Username.Trim(), Password);
            // A stale answer is dropped without touching CanSubmit or Info, which now belong to
            // the newer state.
            if (lastRequest != request)
                return;

            CanSubmit = true;
            if (response.Error != null)
            {
                // Status 0 means no answer arrived. An auth error or an invalid grant means wrong
                // credentials. Any other error shows the server's own message, or a generic one
                // when there is none.
                Info = response.Error.StatusCode == 0
                    ? TranslationHelper.Translate("generic_no_connection")
                    : response.Error.IsAuthError() || response.Error.parsedError?.error == ApiError.INVALID_GRANT
                        ? TranslationHelper.Translate("login_wrong_credentials")
                        : response.Error.parsedError?.message ?? TranslationHelper.Translate("generic_unexpected_error");
                return;
            }

            await CommonFlowDecisors.Login.Get().NextAsync(CommonFlowDecisors.Login.Actions.LOGIN_SUCCESS);
        }

        /// <summary>
        /// Item1 is the user name and Item2 the password. A null tuple throws here.
        /// </summary>
        private void FillCredentials(Tuple<string, string> credentials)
        {
            Username = credentials.Item1;
            Password = credentials.Item2;
        }

        #endregion

        #region Privacy policy and terms of service

        public WebViewSource PrivacyPolicySource =>
            new UrlWebViewSource { Url = ApiService.AddUriToken(UriGenerator.GetPrivacyPolicyUrl()) };

        public WebViewSource TermsOfServiceSource =>
            new UrlWebViewSource { Url = ApiService.AddUriToken(UriGenerator.getTermsOfServiceUrl()) };

        public ICommand AcceptPrivacyPolicyCommand { get; }

        public ICommand AcceptTermsOfServiceCommand { get; }

        /// <summary>Records on the user that the document was accepted, then the login goes on.</summary>
        private async Task Accept(string flag, CommonFlowDecisors.Login.Actions next)
        {
            CanSubmit = false;
            Info = null;
            var response = await ApiRepository.AcceptUserAgreement(flag);
            // The user is reloaded only after the acceptance succeeded, so the one response
            // carries the error of whichever call failed.
            if (response.Error == null)
                response = await Authenticator.Get().LoadUser();
            // CanSubmit comes back before the error check, so a failed acceptance can be tried
            // again.
            CanSubmit = true;

            if (response.Error != null)
            {
                Info = response.Error.parsedError?.message ?? TranslationHelper.Translate("generic_unexpected_error");
                return;
            }

            await CommonFlowDecisors.Login.Get().NextAsync(next);
        }

        #endregion
    }
}
