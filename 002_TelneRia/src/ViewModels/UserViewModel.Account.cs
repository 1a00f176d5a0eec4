/*
 * Validates and submits the account forms bound to UserViewModel. Each submit first clears old
 * messages, and every form with input checks its fields by writing a message into each error
 * property, whose Has flag is announced with it; the submit stops if any flag is set. Valid input
 * goes to ApiRepository while CanSubmit is lowered. Sign-up and credential changes then log in
 * again through Authenticator, and settings changes reload the logged user. Server errors are
 * mapped onto the field they concern, or into Info when none fits. The page gets the result
 * through genericCallback, by navigating back, or through the login flow after sign-up.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows.Input;
using Telneria.Helpers;
using Telneria.Models.Api;
using Telneria.Pages;
using Telneria.Pages.SignUp;
using Telneria.Services.Data.RestApi;
using Telneria.Services.Data.RestApi.network;
using Telneria.Services.Notifications;
using Xamarin.Forms;

namespace Telneria.ViewModels
{
    /// <summary>
    /// The account forms: sign-up, password recovery, the user settings pages (personal data,
    /// username, password, notifications) and a company account seen by its manager.
    /// </summary>
    public partial class UserViewModel
    {
        private Action<object> _genericCallback;
        private User _user;
        private string _guid;
        /// <summary>
        /// Backs IsEnabled. A direct write to this field raises no change notification, so bindings
        /// only see changes made through IsEnabled.
        /// </summary>
        public bool isEnabled;

        private string _emailError;
        private string _passwordError;
        private string _oldPassword;
        private string _oldPasswordError;
        private string _companyName;
        private string _companyNameError;
        private string _serialNumberDevice;
        private string _serialNumberError;
        private string _pinUnlock;
        private string _pinUnlockError;
        private bool _appNotificationEnabled = true;
        private bool _emailAlarmNotificationEnabled = true;
        private bool _privacyPolicy;
        private bool _termsOfUse;
        private int _colorSchemeNumber;
        private bool _isBackButtonVisible;
        private string _verifyCodeSentDescriptionPart1;
        private string _verifyCodeSentDescriptionPart2;
        private bool? _isPushNotificationEnabled;
        private bool? _isEmailNotificationEnabled;

        private ICommand _signUpUser;
        private ICommand _personalInformationSettingsCommand;
        private ICommand _changeUsernameSettingsCommand;
        private ICommand _changePasswordSettingsCommand;
        private ICommand _notificationsPreferencesSettingsCommand;

        /// <summary>
        /// What the page gets back: null when a field is wrong, else the result (the new
        /// credentials, the created user). Replaces the action given to the constructor when set.
        /// </summary>
        public Action<object> genericCallback
        {
            // A null here, including a null written through the setter, means _genericAction is
            // returned instead.
            get => _genericCallback ?? _genericAction;
            set => _genericCallback = value;
        }

        #region Company account

        /// <summary>The account shown (a company account); setting it fills the form from it.</summary>
        public User User
        {
            get => _user;
            set
            {
                SetValue(ref _user, value);
                // Setting null clears only the account. Guid, Name and the other form fields keep
                // their last values.
                if (value == null)
                    return;

                // Each value is copied through its property setter, so every bound field gets its
                // own change notification. Values are copied as given, with no trimming.
                Guid = value.guid;
                Name = value.name;
                Surname = value.surname;
                Email = value.email;
                Phone = value.phone;
                Username = value.username;
                IsEnabled = value.enabled;
            }
        }

        public string Guid
        {
            get => _guid;
            set => SetValue(ref _guid, value);
        }

        /// <summary>Whether the account may log in (false: banned).</summary>
        public bool IsEnabled
        {
            get => isEnabled;
            set => SetValue(ref isEnabled, value);
        }

        #endregion

        #region Errors

        public string EmailError
        {
            get => _emailError;
            set
            {
                // HasEmailError is computed from EmailError, so it is announced here; otherwise a
                // bound error label would keep its old visibility. The other error setters follow
                // the same pattern.
                SetValue(ref _emailError, value);
                OnPropertyChanged(nameof(HasEmailError));
            }
        }

        public bool HasEmailError => !string.IsNullOrEmpty(EmailError);

        public string PasswordError
        {
            get => _passwordError;
            set
            {
                SetValue(ref _passwordError, value);
                OnPropertyChanged(nameof(HasPasswordError));
            }
        }

        public bool HasPasswordError => !string.IsNullOrEmpty(PasswordError);

        /// <summary>Empties every error of the form and the message under it.</summary>
        public void ClearErrors()
        {
            // Info is reset together with the field errors, so each submit starts with no messages
            // left from the previous attempt.
            Info = null;
            EmailError = null;
            UsernameError = null;
            PasswordError = null;
            OldPasswordError = null;
            NewPasswordError = null;
            PasswordRepeatError = null;
            NameError = null;
            SurnameError = null;
            PhoneError = null;
            CompanyNameError = null;
            SerialNumberError = null;
            PinUnlockError = null;
        }

        #endregion

        #region Sign-up

        public string CompanyName
        {
            get => _companyName;
            set => SetValue(ref _companyName, value);
        }

        public string CompanyNameError
        {
            get => _companyNameError;
            set
            {
                SetValue(ref _companyNameError, value);
                OnPropertyChanged(nameof(HasCompanyNameError));
            }
        }

        public bool HasCompanyNameError => !string.IsNullOrEmpty(CompanyNameError);

        /// <summary>The code of the user's device (proof of the right to register, then reclaimed).</summary>
        public string SerialNumberDevice
        {
            get => _serialNumberDevice;
            set => SetValue(ref _serialNumberDevice, value);
        }

        public string SerialNumberError
        {
            get => _serialNumberError;
            set
            {
                SetValue(ref _serialNumberError, value);
                OnPropertyChanged(nameof(HasSerialNumberError));
            }
        }

        public bool HasSerialNumberError => !string.IsNullOrEmpty(SerialNumberError);

        public string PinUnlock
        {
            get => _pinUnlock;
            set => SetValue(ref _pinUnlock, value);
        }

        public string PinUnlockError
        {
            get => _pinUnlockError;
            set
            {
                SetValue(ref _pinUnlockError, value);
                OnPropertyChanged(nameof(HasPinUnlockError));
            }
        }

        public bool HasPinUnlockError => !string.IsNullOrEmpty(PinUnlockError);

        public bool AppNotificationEnabled
        {
            get => _appNotificationEnabled;
            set => SetValue(ref _appNotificationEnabled, value);
        }

        public bool EmailAlarmNotificationEnabled
        {
            get => _emailAlarmNotificationEnabled;
            set => SetValue(ref _emailAlarmNotificationEnabled, value);
        }

        /// <summary>The privacy policy is accepted.</summary>
        public bool PrivacyPolicy
        {
            get => _privacyPolicy;
            set
            {
                SetValue(ref _privacyPolicy, value);
                // CampsFilled is computed from both agreements and CanSubmit, so it has to be
                // announced by hand whenever one of them changes, as SignUp also does when it
                // changes CanSubmit.
                OnPropertyChanged(nameof(CampsFilled));
            }
        }

        /// <summary>The terms of service are accepted.</summary>
        public bool TermsOfUse
        {
            get => _termsOfUse;
            set
            {
                SetValue(ref _termsOfUse, value);
                OnPropertyChanged(nameof(CampsFilled));
            }
        }

        /// <summary>The sign-up may be sent: both agreements accepted and nothing in flight.</summary>
        public bool CampsFilled => PrivacyPolicy && TermsOfUse && CanSubmit;

        /// <summary>1 while the sign-up is in flight (the form is dimmed), else 0.</summary>
        public int ColorSchemeNumber
        {
            get => _colorSchemeNumber;
            set => SetValue(ref _colorSchemeNumber, value);
        }

        /// <summary>
        /// Created on first read and reused for every later read.
        /// </summary>
        public ICommand SignUpUser => _signUpUser ??= new Command(async () => await SignUp());

        private bool IsSignUpDataValid()
        {
            // Every field is checked and gets its message even after an earlier check fails, so
            // the user sees all problems at once.
            NameError = string.IsNullOrWhiteSpace(Name) ? TranslationHelper.Translate("generic_mandatory_field") : null;
            SurnameError = string.IsNullOrWhiteSpace(Surname) ? TranslationHelper.Translate("generic_mandatory_field") : null;
            CompanyNameError = string.IsNullOrWhiteSpace(CompanyName) ? TranslationHelper.Translate("generic_mandatory_field") : null;
            EmailError = CommonHelper.BIsValidEmail(Email) ? null : TranslationHelper.Translate("generic_invalid_email");
            // The username is trimmed before the format check. This is the same trimmed value that
            // SignUp later sends.
            UsernameError = string.IsNullOrWhiteSpace(Username)
                ? TranslationHelper.Translate("generic_mandatory_field")
                : CommonHelper.IsValidUsername(Username.Trim()) ? null : TranslationHelper.Translate("generic_invalid_username");
            // The password is not trimmed: a space counts toward MIN_PASSWORD_LENGTH and is sent
            // as typed.
            PasswordError = string.IsNullOrEmpty(Password) || Password.Length < MIN_PASSWORD_LENGTH
                ? TranslationHelper.Translate("generic_password_too_short")
                : null;
            // The device code is checked as typed and trimmed only later in SignUp, while the PIN
            // is trimmed before its check.
            SerialNumberError = CommonHelper.BisValidSerialNumber(SerialNumberDevice)
                ? null
                : TranslationHelper.Translate("generic_invalid_serial_number");
            PinUnlockError = CommonHelper.BisValidPinUnlock(PinUnlock?.Trim())
                ? null
                : TranslationHelper.Translate("generic_invalid_pin");

            // The Has flags are read only after all the assignments above, because they derive
            // from the error properties just set.
            return !HasNameError && !HasSurnameError && !HasCompanyNameError && !HasEmailError
                   && !HasUsernameError && !HasPasswordError && !HasSerialNumberError && !HasPinUnlockError;
        }

        /// <summary>
        /// Registers the user with the device's code and PIN as proof; the device is kept to be
        /// reclaimed at the login that follows.
        /// </summary>
        private async Task SignUp()
        {
            ClearErrors();
            if (!IsSignUpDataValid())
            {
                // A null tells the page that the form was rejected; the field errors set above
                // carry the reasons.
                genericCallback?.Invoke(null);
                return;
            }

            // This check runs even though CampsFilled already requires both agreements, because
            // the command can run without that flag. This path sets Info and does not call
            // genericCallback.
            if (!PrivacyPolicy || !TermsOfUse)
            {
                Info = TranslationHelper.Translate("generic_accept_agreements");
                return;
            }

            // Username is known to be non-blank after validation. These trimmed values feed both
            // the request and the reclaim stored after it, so the two agree.
            var username = Username.Trim();
            var deviceCode = SerialNumberDevice.Trim();
            var pin = PinUnlock.Trim();

            // Locks the form: CanSubmit false makes CampsFilled false, and ColorSchemeNumber 1
            // dims it. Both exits below restore these values.
            CanSubmit = false;
            ColorSchemeNumber = 1;
            OnPropertyChanged(nameof(CampsFilled));

            // The challenge joins code and PIN with a colon; for example, code AB12 and PIN 1234
            // give AB12:1234. The company gets the trimmed name and the phone's two-letter region.
            // The user gets the UI language's two-letter code and the phone's local time zone id.
            // Password and phone are sent as typed.
            var creation = new UserCreation(deviceCode + ":" + pin, UserCreation.CHALLENGE_TYPE_DEVICE_PIN,
                new CompanyCreation(CompanyName.Trim(), null, RegionInfo.CurrentRegion.TwoLetterISORegionName),
                Email.Trim(), CultureInfo.CurrentUICulture.TwoLetterISOLanguageName, Name.Trim(), Password, Phone,
                PrivacyPolicy, EmailAlarmNotificationEnabled, AppNotificationEnabled, Surname.Trim(), TermsOfUse,
                TimeZoneInfo.Local.Id, username);
            var response = await ApiRepository.Signup(creation, RequestsOptions.WithApplicationJsonContent());

            // On failure the form is unlocked before the error is mapped onto a field, so the user
            // can correct it and send again.
            if (response.Error != null)
            {
                CanSubmit = true;
                ColorSchemeNumber = 0;
                OnPropertyChanged(nameof(CampsFilled));
                OnSignUpUserError(response.Error);
                return;
            }

            // Uses the same trimmed PIN and code as the challenge, and is stored before the login
            // call below.
            Authenticator.Get().SetReclaimedDevice(new DeviceReclaim(pin, deviceCode));
            // The page gets the new credentials as soon as the account exists, before the login
            // and whatever its result.
            genericCallback?.Invoke(new Tuple<string, string>(username, Password));

            // The form is unlocked whichever way the login ends.
            var login = await Authenticator.Get().Login(username, Password);
            CanSubmit = true;
            ColorSchemeNumber = 0;
            OnPropertyChanged(nameof(CampsFilled));
            // The account already exists even when this login fails, so the flow moves on to the
            // login step instead of returning to the form.
            if (login.Error != null)
            {
                await CommonFlowDecisors.Login.Get().NextAsync(CommonFlowDecisors.Login.Actions.LOGIN_REQUIRED);
                return;
            }

            await CommonFlowDecisors.Login.Get().NextAsync(CommonFlowDecisors.Login.Actions.LOGIN_SUCCESS);
        }

        /// <summary>Puts the error of a sign-up (or of a company account creation) on its field.</summary>
        public void OnSignUpUserError(ApiError error)
        {
            // A null error leaves every field unchanged.
            if (error == null)
                return;

            // The first matching case wins, so order matters: an error that is both an invalid
            // username and a 409 is reported on the username, not as a duplicate user.
            if (error.isInvalidUsername())
            {
                UsernameError = TranslationHelper.Translate("generic_username_not_available");
            }
            else if (error.isDeviceNotReclaimableError())
            {
                PinUnlockError = TranslationHelper.Translate("device_not_reclaimable_error");
            }
            else if (error.StatusCode == System.Net.HttpStatusCode.Conflict)
            {
                // A conflict both opens the duplicate-user popup and marks the e-mail field.
                App.NavigationService.PushPopup(new DoubleUserPopup());
                EmailError = TranslationHelper.Translate("generic_double_user_description");
            }
            else if (error.isForbidden())
            {
                PinUnlockError = TranslationHelper.Translate("generic_invalid_device_challenge");
            }
            else if (error.isAccessRestricted() || error.isNotFound())
            {
                SerialNumberError = TranslationHelper.Translate("generic_device_not_found");
            }
            else if (error.parsedError?.error == "invalid_email")
            {
                EmailError = TranslationHelper.Translate("generic_invalid_email");
            }
            else
            {
                // StatusCode 0 is read as no response at all. Otherwise the server's own message
                // is preferred over the generic one.
                Info = error.StatusCode == 0
                    ? TranslationHelper.Translate("generic_no_connection")
                    : error.parsedError?.message ?? TranslationHelper.Translate("generic_unexpected_error");
            }
        }

        #endregion

        #region Password recovery

        public bool IsBackButtonVisible
        {
            get => _isBackButtonVisible;
            set => SetValue(ref _isBackButtonVisible, value);
        }

        public string VerifyCodeSentDescriptionPart1
        {
            get => _verifyCodeSentDescriptionPart1;
            set => SetValue(ref _verifyCodeSentDescriptionPart1, value);
        }

        public string VerifyCodeSentDescriptionPart2
        {
            get => _verifyCodeSentDescriptionPart2;
            set => SetValue(ref _verifyCodeSentDescriptionPart2, value);
        }

        /// <summary>The e-mail the recovery code goes to is well formed.</summary>
        public bool IsEmailDataValid()
        {
            // Only EmailError is rewritten; other errors and Info are left as they are.
            EmailError = CommonHelper.BIsValidEmail(Email) ? null : TranslationHelper.Translate("generic_invalid_email");
            return !HasEmailError;
        }

        /// <summary>The new username, password and its repeat (recovery step 2) are acceptable.</summary>
        public bool IsPasswordDataValid()
        {
            // All three fields are checked before returning, so every message appears at once.
            UsernameError = string.IsNullOrWhiteSpace(Username)
                ? TranslationHelper.Translate("generic_mandatory_field")
                : CommonHelper.IsValidUsername(Username.Trim()) ? null : TranslationHelper.Translate("generic_invalid_username");
            PasswordError = string.IsNullOrEmpty(Password) || Password.Length < MIN_PASSWORD_LENGTH
                ? TranslationHelper.Translate("generic_password_too_short")
                : null;
            // The two values are compared exactly, with no trimming, so a trailing space in either
            // field counts as a mismatch.
            PasswordRepeatError = Password != PasswordRepeat ? TranslationHelper.Translate("generic_passwords_do_not_match") : null;
            return !HasUsernameError && !HasPasswordError && !HasPasswordRepeatError;
        }

        #endregion

        #region User settings

        public string OldPassword
        {
            get => _oldPassword;
            set => SetValue(ref _oldPassword, value);
        }

        public string OldPasswordError
        {
            get => _oldPasswordError;
            set
            {
                SetValue(ref _oldPasswordError, value);
                OnPropertyChanged(nameof(HasOldPasswordError));
            }
        }

        public bool HasOldPasswordError => !string.IsNullOrEmpty(OldPasswordError);

        public bool IsPushNotificationEnabled
        {
            // Until the toggle is written, the value comes from the logged user, or is false when
            // no user is logged in. After a write, the local choice stands even if the logged user
            // is reloaded.
            get => _isPushNotificationEnabled ?? Authenticator.Get().LoggedUser?.receivePushNotifications ?? false;
            set
            {
                // Written without SetValue, so the change is announced on every write, even when
                // the value is the same. The iOS warning depends on this value and is announced as
                // well.
                _isPushNotificationEnabled = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsNotificationsWarningVisible));
            }
        }

        public bool IsEmailNotificationEnabled
        {
            get => _isEmailNotificationEnabled ?? Authenticator.Get().LoggedUser?.receiveEmailNotifications ?? false;
            set
            {
                _isEmailNotificationEnabled = value;
                OnPropertyChanged();
            }
        }

        /// <summary>On iOS the phone's own setting may still block the push messages asked for.</summary>
        public bool IsNotificationsWarningVisible => Device.RuntimePlatform == Device.iOS && IsPushNotificationEnabled;

        public string IOSNotificationsWarning => TranslationHelper.Translate("ios_notifications_warning");

        /// <summary>
        /// Each settings command is created on first read and reused afterwards.
        /// </summary>
        public ICommand PersonalInformationSettingsCommand =>
            _personalInformationSettingsCommand ??= new Command(async () => await SavePersonalInformation());

        public ICommand ChangeUsernameSettingsCommand =>
            _changeUsernameSettingsCommand ??= new Command(async () => await ChangeUsername());

        public ICommand ChangePasswordSettingsCommand =>
            _changePasswordSettingsCommand ??= new Command(async () => await ChangePassword());

        public ICommand NotificationsPreferencesSettingsCommand =>
            _notificationsPreferencesSettingsCommand ??= new Command(async () => await SaveNotificationsPreferences());

        /// <summary>Name, surname and phone of the logged user; back to the settings when saved.</summary>
        private async Task SavePersonalInformation()
        {
            ClearErrors();
            NameError = string.IsNullOrWhiteSpace(Name) ? TranslationHelper.Translate("generic_mandatory_field") : null;
            SurnameError = string.IsNullOrWhiteSpace(Surname) ? TranslationHelper.Translate("generic_mandatory_field") : null;
            // Phone is optional: an empty value passes, and anything else must contain only
            // digits.
            PhoneError = !string.IsNullOrEmpty(Phone) && !CommonHelper.containsOnlyDigits(Phone)
                ? TranslationHelper.Translate("generic_error_must_contain_only_digits")
                : null;
            if (HasNameError || HasSurnameError || HasPhoneError)
                return;

            var patch = new JsonPatch();
            patch.list.Add(new JsonPatchValue(JsonPatchValue.OpType.REPLACE, "/name", Name.Trim()));
            patch.list.Add(new JsonPatchValue(JsonPatchValue.OpType.REPLACE, "/surname", Surname.Trim()));
            // A null phone is sent as an empty string, while name and surname are sent trimmed.
            patch.list.Add(new JsonPatchValue(JsonPatchValue.OpType.REPLACE, "/phone", Phone ?? string.Empty));
            await SaveAndGoBack(ApiRepository.PatchCurrentUser(patch));
        }

        /// <summary>A new username, confirmed with the password; the login is renewed with it.</summary>
        private async Task ChangeUsername()
        {
            ClearErrors();
            UsernameError = string.IsNullOrWhiteSpace(Username)
                ? TranslationHelper.Translate("generic_mandatory_field")
                : CommonHelper.IsValidUsername(Username.Trim()) ? null : TranslationHelper.Translate("generic_invalid_username");
            // Only presence is checked here, because this is the current password confirming the
            // change, not a new one.
            PasswordError = string.IsNullOrEmpty(Password) ? TranslationHelper.Translate("generic_password_required") : null;
            if (HasUsernameError || HasPasswordError)
                return;

            var username = Username.Trim();
            CanSubmit = false;
            // Old and new password are the same, so only the username changes.
            var response = await ApiRepository.PutUserCurrentCredentials(new Credentials(Password, Password, username));
            // The login runs only when the change succeeded, and its result replaces the response.
            // If the login fails, its error is the one shown, even though the username has already
            // changed.
            if (response.Error == null)
                response = await Authenticator.Get().Login(username, Password);
            CanSubmit = true;

            if (response.Error != null)
            {
                OnCredentialsError(response.Error);
                return;
            }

            await App.NavigationService.GoBack();
        }

        /// <summary>A new password, confirmed with the old one; the login is renewed with it.</summary>
        private async Task ChangePassword()
        {
            ClearErrors();
            OldPasswordError = string.IsNullOrEmpty(OldPassword) ? TranslationHelper.Translate("generic_password_required") : null;
            NewPasswordError = string.IsNullOrEmpty(NewPassword)
                ? TranslationHelper.Translate("generic_password_required")
                : NewPassword.Length < MIN_PASSWORD_LENGTH ? TranslationHelper.Translate("generic_password_too_short") : null;
            PasswordRepeatError = NewPassword != PasswordRepeat ? TranslationHelper.Translate("generic_passwords_do_not_match") : null;
            if (HasOldPasswordError || HasNewPasswordError || HasPasswordRepeatError)
                return;

            // Null when no user is logged in. The request is still sent, and the re-login below is
            // then skipped.
            var username = Authenticator.Get().LoggedUser?.username;
            CanSubmit = false;
            var response = await ApiRepository.PutUserCurrentCredentials(new Credentials(OldPassword, NewPassword, username));
            if (response.Error == null && username != null)
                response = await Authenticator.Get().Login(username, NewPassword);
            CanSubmit = true;

            if (response.Error != null)
            {
                OnCredentialsError(response.Error);
                return;
            }

            await App.NavigationService.GoBack();
        }

        private void OnCredentialsError(ApiError error)
        {
            // Both credential methods call this only with a non-null error. A 400, forbidden or
            // auth error is put on both password fields, so the username page and the password
            // page each show it.
            if (error.isInvalidUsername())
                UsernameError = TranslationHelper.Translate("generic_username_not_available");
            else if (error.StatusCode == System.Net.HttpStatusCode.BadRequest || error.isForbidden() || error.IsAuthError())
            {
                PasswordError = TranslationHelper.Translate("generic_wrong_password");
                OldPasswordError = PasswordError;
            }
            else
                Info = error.parsedError?.message ?? TranslationHelper.Translate("generic_unexpected_error");
        }

        /// <summary>
        /// Push and e-mail notifications of the logged user; the phone follows the user's push
        /// topic only while push messages are on.
        /// </summary>
        private async Task SaveNotificationsPreferences()
        {
            ClearErrors();
            // Read once before the request, so the topic below follows the value that was sent.
            var push = IsPushNotificationEnabled;
            var patch = new JsonPatch();
            patch.list.Add(new JsonPatchValue(JsonPatchValue.OpType.REPLACE, "/receivePushNotifications", push));
            patch.list.Add(new JsonPatchValue(JsonPatchValue.OpType.REPLACE, "/receiveEmailNotifications", IsEmailNotificationEnabled));
            // On failure, Save has already put the message in Info, and the page stays open.
            if (!await Save(ApiRepository.PatchCurrentUser(patch)))
                return;

            // The phone follows topics only where the platform has push messages.
            var user = Authenticator.Get().LoggedUser;
            // The topic is computed from the logged user's guid.
            if (user != null && DependencyService.Get<INotificationManager>() != null)
            {
                var manager = AppNotificationManager.GetInstance();
                var topic = manager.GetTopicFromUser(user.guid);
                if (push)
                    manager.SubscribeToTopic(topic);
                else
                    manager.UnsubscribeToTopic(topic);
            }

            await App.NavigationService.GoBack();
        }

        private async Task SaveAndGoBack(Task<ApiResponse<User>> request)
        {
            // Navigates back only on success; on failure the page stays open with Info set.
            if (await Save(request))
                await App.NavigationService.GoBack();
        }

        /// <summary>Sends the change, then reloads the logged user; false with the error in Info.</summary>
        private async Task<bool> Save(Task<ApiResponse<User>> request)
        {
            // The caller created the request task; Save locks the form while awaiting it.
            CanSubmit = false;
            var response = await request;
            // On success the logged user is reloaded, so getters that fall back to LoggedUser see
            // the saved values. A failed reload is reported the same way as a failed save.
            if (response.Error == null)
                response = await Authenticator.Get().LoadUser();
            CanSubmit = true;

            if (response.Error != null)
            {
                Info = response.Error.parsedError?.message ?? TranslationHelper.Translate("generic_unexpected_error");
                return false;
            }
            return true;
        }

        #endregion
    }
}
