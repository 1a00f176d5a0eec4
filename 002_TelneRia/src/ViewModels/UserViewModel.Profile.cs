using System.Threading.Tasks;
using System.Windows.Input;
using Telneria.Helpers;
using Telneria.Models.Api;
using Telneria.Pages;
using Telneria.Services.Data.RestApi;
using Telneria.Services.Data.RestApi.network;
using Xamarin.Forms;

namespace Telneria.ViewModels
{
    /// <summary>
    /// The user's credentials and personal data: the checks on what is typed, each field with its
    /// own error, and saving them.
    /// </summary>
    public partial class UserViewModel
    {
        /// <summary>
        /// The same minimum applies to the sign-up, recovery, password-change and first-login
        /// checks.
        /// </summary>
        private const int MIN_PASSWORD_LENGTH = 8;

        private string _usernameError;
        private string _newPassword;
        private string _newPasswordError;
        private string _passwordRepeat;
        private string _passwordRepeatError;
        private string _name;
        private string _nameError;
        private string _surname;
        private string _surnameError;
        private string _phone;
        private string _phoneError;
        private string _email;
        private ICommand _changeUsernameAndPasswordCommand;
        private ICommand _completeUserCommand;

        public string UsernameError
        {
            get => _usernameError;
            set
            {
                SetValue(ref _usernameError, value);
                OnPropertyChanged(nameof(HasUsernameError));
            }
        }

        public bool HasUsernameError => !string.IsNullOrEmpty(UsernameError);

        public string NewPassword
        {
            get => _newPassword;
            set => SetValue(ref _newPassword, value);
        }

        public string NewPasswordError
        {
            get => _newPasswordError;
            set
            {
                SetValue(ref _newPasswordError, value);
                OnPropertyChanged(nameof(HasNewPasswordError));
            }
        }

        public bool HasNewPasswordError => !string.IsNullOrEmpty(NewPasswordError);

        public string PasswordRepeat
        {
            get => _passwordRepeat;
            set => SetValue(ref _passwordRepeat, value);
        }

        public string PasswordRepeatError
        {
            get => _passwordRepeatError;
            set
            {
                SetValue(ref _passwordRepeatError, value);
                OnPropertyChanged(nameof(HasPasswordRepeatError));
            }
        }

        public bool HasPasswordRepeatError => !string.IsNullOrEmpty(PasswordRepeatError);

        public string Name
        {
            get => _name;
            set => SetValue(ref _name, value);
        }

        public string NameError
        {
            get => _nameError;
            set
            {
                SetValue(ref _nameError, value);
                OnPropertyChanged(nameof(HasNameError));
            }
        }

        public bool HasNameError => !string.IsNullOrEmpty(NameError);

        public string Surname
        {
            get => _surname;
            set => SetValue(ref _surname, value);
        }

        public string SurnameError
        {
            get => _surnameError;
            set
            {
                SetValue(ref _surnameError, value);
                OnPropertyChanged(nameof(HasSurnameError));
            }
        }

        public bool HasSurnameError => !string.IsNullOrEmpty(SurnameError);

        public string Phone
        {
            get => _phone;
            set => SetValue(ref _phone, value);
        }

        public string PhoneError
        {
            get => _phoneError;
            set
            {
                SetValue(ref _phoneError, value);
                OnPropertyChanged(nameof(HasPhoneError));
            }
        }

        public bool HasPhoneError => !string.IsNullOrEmpty(PhoneError);

        /// <summary>What the user types; the logged-in user's e-mail until then.</summary>
        public string Email
        {
            // Setting it to null makes it show the logged user's e-mail again.
            get => _email ?? Authenticator.Get().LoggedUser?.email;
            set => SetValue(ref _email, value);
        }

        /// <summary>First login: a username of the user's own and a new password.</summary>
        public ICommand ChangeUsernameAndPasswordCommand =>
            _changeUsernameAndPasswordCommand ??= new Command(async () => await ChangeUsernameAndPassword());

        /// <summary>The personal data the account lacks.</summary>
        public ICommand CompleteUserCommand => _completeUserCommand ??= new Command(async () => await CompleteUser());

        /// <summary>Fills the personal fields from the logged-in user.</summary>
        public void LoadUserData()
        {
            var user = Authenticator.Get().LoggedUser;
            // With no logged user all three fields are set to null.
            Name = user?.name;
            Surname = user?.surname;
            Phone = user?.phone;
        }

        private bool CheckCredentials()
        {
            // All three checks run before returning, so every wrong field shows its error at once.
            UsernameError = string.IsNullOrWhiteSpace(Username)
                ? TranslationHelper.Translate("generic_mandatory_field")
                : CommonHelper.IsValidUsername(Username.Trim()) ? null : TranslationHelper.Translate("generic_invalid_username");
            NewPasswordError = string.IsNullOrEmpty(NewPassword)
                ? TranslationHelper.Translate("generic_password_required")
                : NewPassword.Length < MIN_PASSWORD_LENGTH ? TranslationHelper.Translate("generic_password_too_short") : null;
            PasswordRepeatError = NewPassword != PasswordRepeat ? TranslationHelper.Translate("generic_passwords_do_not_match") : null;
            return !HasUsernameError && !HasNewPasswordError && !HasPasswordRepeatError;
        }

        private async Task ChangeUsernameAndPassword()
        {
            if (!CheckCredentials())
                return;

            CanSubmit = false;
            // No old password is sent on this path, only the new password and the trimmed
            // username.
            var response = await ApiRepository.PutUserCurrentCredentials(new Credentials(null, NewPassword, Username.Trim()));
            var username = Username.Trim();
            if (response.Error == null)
                response = await Authenticator.Get().Login(username, NewPassword);
            CanSubmit = true;

            if (response.Error != null)
            {
                // Errors here go to Info rather than to a field; only an unavailable username gets
                // its own message.
                Info = response.Error.isInvalidUsername()
                    ? TranslationHelper.Translate("generic_username_not_available")
                    : response.Error.parsedError?.message ?? TranslationHelper.Translate("generic_unexpected_error");
                return;
            }

            // The login flow decides which page comes next.
            await CommonFlowDecisors.Login.Get().NextAsync(CommonFlowDecisors.Login.Actions.CHANGE_CREDENTIALS_SUCCESS);
        }

        private async Task CompleteUser()
        {
            NameError = string.IsNullOrWhiteSpace(Name) ? TranslationHelper.Translate("generic_mandatory_field") : null;
            SurnameError = string.IsNullOrWhiteSpace(Surname) ? TranslationHelper.Translate("generic_mandatory_field") : null;
            // Leading '+' signs are stripped only for the check: "+39123" passes, "39+123" fails.
            // The phone is saved as typed, '+' included.
            PhoneError = !string.IsNullOrEmpty(Phone) && !CommonHelper.containsOnlyDigits(Phone.TrimStart('+'))
                ? TranslationHelper.Translate("generic_error_must_contain_only_digits")
                : null;
            if (HasNameError || HasSurnameError || HasPhoneError)
                return;

            CanSubmit = false;
            var patch = new JsonPatch();
            patch.list.Add(new JsonPatchValue(JsonPatchValue.OpType.REPLACE, "/name", Name.Trim()));
            patch.list.Add(new JsonPatchValue(JsonPatchValue.OpType.REPLACE, "/surname", Surname.Trim()));
            // A null phone is sent as an empty string, so an empty field clears the stored phone.
            patch.list.Add(new JsonPatchValue(JsonPatchValue.OpType.REPLACE, "/phone", Phone ?? string.Empty));
            var response = await ApiRepository.PatchCurrentUser(patch);
            // The logged user is reloaded only after a successful patch, so the flow that follows
            // sees the completed data.
            if (response.Error == null)
                response = await Authenticator.Get().LoadUser();
            CanSubmit = true;

            if (response.Error != null)
            {
                Info = response.Error.parsedError?.message ?? TranslationHelper.Translate("generic_unexpected_error");
                return;
            }

            await CommonFlowDecisors.Login.Get().NextAsync(CommonFlowDecisors.Login.Actions.COMPLETE_USER_SUCCESS);
        }
    }
}
