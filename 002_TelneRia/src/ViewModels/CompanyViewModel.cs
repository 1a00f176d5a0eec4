/*
 * Backs the company-account screens in one of three modes chosen in the constructor: a paged,
 * searchable user list, a form that creates an account, and an edit screen for one account. The
 * list pages through ApiRepository.GetUsers with a shared filter and throws away responses that
 * arrive after a newer reload. The add and edit modes first load the roles the logged user may
 * manage and arrange them for a picker. The edit actions (reset password, delete, ban or unban,
 * change role) report success to the list page through callbacks it supplies, so the list is
 * patched in place instead of reloaded. Form fields, errors and the Info message live on the
 * shared UserViewModel, and IsRefreshing marks a request in progress.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Telneria.Helpers;
using Telneria.Models.Api;
using Telneria.Pages.CompanyAccounts;
using Telneria.Services.Data.RestApi;
using Telneria.Services.Data.RestApi.network;
using Telneria.ViewModels;
using Xamarin.Forms;

namespace Telneria.ViewModels
{
    public class CompanyViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Number of users asked for per request; after each successful page the offset moves
        /// forward by this amount.
        /// </summary>
        private static readonly int PAGE_SIZE = 40;
        /// <summary>
        /// Holds the search key, limit and offset sent to GetUsers; the offset changes between
        /// pages, and the key persists across reloads.
        /// </summary>
        private readonly UserFilter.Map userFilter = new UserFilter.Map();
        private bool canLoadMore;
        private bool isRefreshing;
        /// <summary>
        /// Raised by every reload; NextListPage keeps a copy across its await so an older, slower
        /// response can be detected and dropped.
        /// </summary>
        private int listRequestId;

        /// <summary>
        /// The three callbacks are assigned only in edit mode and are called after a successful
        /// delete, ban change or role change.
        /// </summary>
        public Action<string> onAccountDeleted = null;
        public Action<Tuple<string, User>> onUserEnabled = null;
        public Action<Tuple<string, User>> onUserRoleChanged = null;

        private ObservableCollection<User> _userList { get; set; }

        public List<Role> _availableRoles { get; set; }
        public int _availableRolesIndex { get; set; }
        /// <summary>
        /// Value the index had before its last assignment; the setter records it so a rejected role
        /// change can be undone.
        /// </summary>
        public int _availableOldRolesIndex { get; set; }

        private UserViewModel userViewModel;

        public Command AddCompanyAccountCommand { get; set; }
        public Command EditCompanyAccountCommand { get; set; }
        public Command CreateCompanyAccountCommand { get; set; }
        public Command RestorePasswordCommand { get; set; }
        public Command DeleteAccountCommand { get; set; }


        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The mode picks the initialisation; data goes to the UserViewModel in every mode and also
        /// becomes its genericCallback in add mode, while user and the callbacks matter only in
        /// edit mode. Any other mode only creates the UserViewModel.
        /// </summary>
        public CompanyViewModel(UserViewModel.Mode mode, Action<object> data, User user,
            Action<string> onAccountDeleted,
            Action<Tuple<string, User>> onUserEnabled,
            Action<Tuple<string, User>> onUserRoleChanged)
        {
            UserViewModel = new UserViewModel(mode, data);

            switch (mode)
            {
                case UserViewModel.Mode.COMPANY_ACCOUNT_EDIT:
                    InitEditMode(user, onAccountDeleted, onUserEnabled, onUserRoleChanged);
                    break;
                case UserViewModel.Mode.COMPANY_ACCOUNT_LIST:
                    InitCompanyAccountListMode();
                    break;
                case UserViewModel.Mode.COMPANY_ACCOUNT_NEW:
                    InitAddMode(data);
                    break;
            }
        }

        public UserViewModel UserViewModel
        {
            get => userViewModel;
            set
            {
                userViewModel = value;
                OnPropertyChanged(nameof(UserViewModel));
            }
        }

        public ObservableCollection<User> UserList
        {
            get => _userList;
            set => _userList = value;
        }

        public List<Role> AvailableRoles
        {
            get => _availableRoles;
            set
            {
                _availableRoles = value;
                OnPropertyChanged(nameof(AvailableRoles));
                // The index is announced too, so a picker bound to both re-reads its selection
                // after the source list is replaced.
                OnPropertyChanged(nameof(AvailableRolesIndex));
            }
        }

        public int AvailableRolesIndex
        {
            get => _availableRolesIndex;
            set
            {
                // Example: the index goes from 0 to 2, so the old index becomes 0;
                // ResetAvailableRoleIndex then sets it back to 0 and the old index becomes 2.
                _availableOldRolesIndex = _availableRolesIndex;
                _availableRolesIndex = value;
                OnPropertyChanged(nameof(AvailableRolesIndex));
            }
        }

        public bool CanLoadMore
        {
            get => canLoadMore;
            set
            {
                canLoadMore = value;
                OnPropertyChanged(nameof(CanLoadMore));
            }
        }

        public bool IsRefreshing
        {
            get => isRefreshing;
            set
            {
                isRefreshing = value;
                OnPropertyChanged(nameof(IsRefreshing));
            }
        }


        /// <summary>
        /// The template follows the enabled state and gets the full name, written as Name, a space
        /// and Surname.
        /// </summary>
        public string AccountEnableDisableText =>
            string.Format(TranslationHelper.Translate(
                this.UserViewModel.IsEnabled
                    ? "parametrized_account_enabled_disclaimer"
                    : "parametrized_account_disabled_disclaimer"),
                this.UserViewModel.Name + " " + this.UserViewModel.Surname);

        public string AccountResetPasswordText => string.Format(
            TranslationHelper.Translate("parametrized_reset_account_password_disclaimer"), this.UserViewModel.Email);

        /// <summary>
        /// Because this goes through the setter, which saves the current value first, two calls in
        /// a row swap between the last two indexes.
        /// </summary>
        public void ResetAvailableRoleIndex()
        {
            this.AvailableRolesIndex = this._availableOldRolesIndex;
        }

        // START Init Modes

        void InitCompanyAccountListMode()
        {
            // The collection is created only in list mode; ReloadList, paging and the launch
            // callbacks all work on it.
            this._userList = new ObservableCollection<User>();
            AddCompanyAccountCommand = new Command(LaunchAddCompanyAccount);
            EditCompanyAccountCommand = new Command(LaunchEditCompanyAccount);
            // Loads the first page as soon as the list screen's model is built.
            ReloadList();
        }

        void InitAddMode(Action<object> data)
        {
            this.UserViewModel.Name = string.Empty;
            this.UserViewModel.Surname = string.Empty;
            this.UserViewModel.Email = string.Empty;
            this.UserViewModel.genericCallback = data;
            // Fresh, empty form; the picker source is filled once the role request comes back.
            LoadManagedRolesByCurrentUser(o => { SetRolesSource(o); });
            CreateCompanyAccountCommand = new Command(CretateNewCompanyUser);
        }


        void InitEditMode(User user,
            Action<string> onAccountDeleted,
            Action<Tuple<string, User>> onUserEnabled,
            Action<Tuple<string, User>> onUserRoleChanged)
        {
            this.onAccountDeleted = onAccountDeleted;
            this.onUserEnabled = onUserEnabled;
            this.onUserRoleChanged = onUserRoleChanged;

            // With no user passed, the UserViewModel keeps whatever User it already has;
            // SetRolesSource falls back to the logged user's roles when that is null.
            if (user != null) this.UserViewModel.User = user;
            LoadManagedRolesByCurrentUser(o => { SetRolesSource(o); });
        }

        // END Init Modes

        public async void LoadManagedRolesByCurrentUser(Action<List<Role>> onResult)
        {
            var response = await ApiRepository.GetUserRoleManaged();
            if (response.Response != null)
            {
                onResult(response.Response.list);
            }
            else
            {
                await App.NavigationService.GoBack();
            }
        }


        /// <summary>
        /// A new search text restarts paging from the first page.
        /// </summary>
        public void SetFilterSeachedText(string o)
        {
            this.userFilter.key = o;
            ReloadList();
        }


        /// <summary>
        /// Offset goes back to 0 and the request id is raised before clearing, so a page still in
        /// flight for the old filter is ignored when it arrives.
        /// </summary>
        public void ReloadList()
        {
            this.userFilter.limit = PAGE_SIZE;
            this.userFilter.offset = 0;
            this.listRequestId++;
            UserList.Clear();
            NextListPage();
        }


        /// <summary>
        /// Loads one page at the filter's current offset and appends it; the Info message is
        /// cleared first.
        /// </summary>
        public async void NextListPage()
        {
            IsRefreshing = true;
            this.UserViewModel.Info = string.Empty;
            var requestId = this.listRequestId;
            var result = await ApiRepository.GetUsers(this.userFilter);
            // Example: reload with key "a" (id 1), then with "ab" (id 2); if the "a" response
            // returns last, its captured id 1 differs from 2 and nothing is added.
            if (requestId != this.listRequestId) return;
            if (result.Response != null)
            {
                foreach (var item in result.Response.list) UserList.Add(item);
                // A non-null next link is the only signal that more pages exist.
                CanLoadMore = result.Response.links.next != null;
                this.SetNoResultFound();
                // The offset advances only on success, so after an error the next attempt asks for
                // the same page again.
                this.userFilter.offset += PAGE_SIZE;
                IsRefreshing = false;
            }
            else
            {
                // Failure leaves the list and CanLoadMore unchanged and shows a generic error in
                // Info.
                OnLoadUsersError(result.Error);
                IsRefreshing = false;
            }
        }

        private void OnLoadUsersError(ApiError apiError)
        {
            this.UserViewModel.Info = TranslationHelper.Translate("generic_error");
        }

        private void SetNoResultFound()
        {
            // The no-results text appears only when the last page has been reached and nothing was
            // added at all.
            if (!CanLoadMore && UserList.Count == 0)
                this.UserViewModel.Info = TranslationHelper.Translate("generic_no_locations");
        }

        /// <summary>
        /// Builds the picker source from the manageable roles, moving roles already held to the
        /// front. Example: roles A, B, C with B and C held: A is appended, giving [A]; B is
        /// inserted first, giving [B, A]; C is inserted first, giving [C, B, A]. If none is held,
        /// ROLE_NONE is put in front, so index 0 is either a held role or that entry.
        /// </summary>
        public void SetRolesSource(List<Role> list)
        {
            var newSource = new List<Role>();
            // Edit mode compares against the edited account's roles; with no User (add mode), it
            // uses the logged user's roles.
            var currentRoles = this.UserViewModel.User == null
                ? Authenticator.Get().LoggedUser.roles
                : this.UserViewModel.User.roles;
            var selectedRoleFound = false;
            foreach (var role in list)
            {
                if (currentRoles.Contains(role.code))
                {
                    newSource.Insert(0, role);
                    selectedRoleFound = true;
                }
                else
                {
                    newSource.Add(role);
                }
            }

            if (!selectedRoleFound) newSource.Insert(0, Role.ROLE_NONE);
            this.AvailableRoles = newSource;
        }

        /// <summary>
        /// obj is the selected picker index. CanSubmit stays false while the request runs and is
        /// restored after a validation failure or an API error; on success the created user goes to
        /// genericCallback and the page closes.
        /// </summary>
        private async void CretateNewCompanyUser(object obj)
        {
            this.UserViewModel.ClearErrors();
            this.UserViewModel.CanSubmit = false;

            if (!IsCreateCompanyUserDataValid((int) obj))
            {
                this.UserViewModel.CanSubmit = true;
                return;
            }

            // Only the company guid and challenge type are given here; name, surname, email and
            // roles are set just below.
            var userCreation = new UserCreation(Authenticator.Get().LoggedUser.company.guid,
                UserCreation.CHALLENGE_TYPE_COMPANY, null, null, null, null,
                null, null, false, false,
                false, null, false, null,
                null, null);
            userCreation.name = this.UserViewModel.Name;
            userCreation.surname = this.UserViewModel.Surname;
            userCreation.email = this.UserViewModel.Email;
            // The account is created with exactly one role, the one at the picked index.
            userCreation.roles = new List<string> {AvailableRoles[(int) obj].code};
            var result = await ApiRepository.Signup(userCreation, RequestsOptions.WithApplicationJsonContent());
            if (result.Response != null)
            {
                this.UserViewModel.genericCallback(result.Response);
                App.NavigationService.GoBack();
            }
            else
            {
                this.UserViewModel.OnSignUpUserError(result.Error);
                this.UserViewModel.CanSubmit = true;
            }
        }

        /// <summary>
        /// Checks in order and stops at the first failure, so at most one message is set: a role
        /// picked (-1 means none), a valid email, an email different from the logged user's own,
        /// then name, then surname. Each condition also stores its result in isInvalidInput.
        /// </summary>
        private bool IsCreateCompanyUserDataValid(int selectedRoleIndex)
        {
            var isInvalidInput = false;
            if (isInvalidInput = selectedRoleIndex == -1)
            {
                this.UserViewModel.Info = TranslationHelper.Translate("generic_mandatory_field");
            }
            else if (isInvalidInput = !CommonHelper.BIsValidEmail(this.UserViewModel.Email))
            {
                this.UserViewModel.EmailError = TranslationHelper.Translate("generic_mandatory_field");
            }
            else if (isInvalidInput = Authenticator.Get().LoggedUser.email.Equals(this.UserViewModel.Email))
            {
                this.UserViewModel.EmailError = TranslationHelper.Translate("location_detail_unable_send_email");
            }
            else if (isInvalidInput = string.IsNullOrEmpty(this.UserViewModel.Name))
            {
                this.UserViewModel.NameError = TranslationHelper.Translate("generic_mandatory_field");
            }
            else if (isInvalidInput = string.IsNullOrEmpty(this.UserViewModel.Surname))
            {
                this.UserViewModel.SurnameError = TranslationHelper.Translate("generic_mandatory_field");
            }

            return !isInvalidInput;
        }

        /// <summary>
        /// Infinite scroll: when the last row appears and no request is running and more pages
        /// exist, the next page is fetched. The IsRefreshing guard keeps repeated appear events
        /// from requesting the same page twice.
        /// </summary>
        public void OnListItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            if (IsRefreshing || !CanLoadMore) return;
            var user = e.Item as User;
            var index = UserList.IndexOf(user);
            if (UserList.Count - 1 == index) NextListPage();
        }

        // START LAUNCH PAGES

        private void LaunchEditCompanyAccount(object obj)
        {
            // obj is the tapped User; the logged user's own row does not open the editor.
            var user = (User) obj;
            if (user.IsLoggedUser) return;
            // The editor gets three callbacks: delete removes the row with that guid, and the
            // enable and role callbacks replace the row at its position with the user passed back,
            // keeping the list order.
            App.NavigationService.NavigateAsync(
                new EditCompanyAccountsPage(user,
                    guid =>
                    {
                        var index = FindUserByGuid(guid);
                        if (index != null) UserList.Remove(index);
                    },
                    guidAndState =>
                    {
                        var index = FindUserByGuid(guidAndState.Item1);
                        if (index != null)
                        {
                            var position = UserList.IndexOf(index);
                            UserList.Remove(index);
                            UserList.Insert(position, guidAndState.Item2);
                        }
                    },
                    guidAndRole =>
                    {
                        var index = FindUserByGuid(guidAndRole.Item1);
                        var position = UserList.IndexOf(index);
                        if (index != null)
                        {
                            UserList.Remove(index);
                            UserList.Insert(position, guidAndRole.Item2);
                        }
                    }));
        }


        /// <summary>
        /// Linear search returning the first user whose guid matches, or null if none does.
        /// </summary>
        private User FindUserByGuid(string guid)
        {
            foreach (var model in UserList)
            {
                if (model.guid.Equals(guid))
                {
                    return model;
                }
            }

            return null;
        }
         void LaunchAddCompanyAccount(object obj)
        {
            // A newly created account is put at the top of the list instead of triggering a
            // reload.
            var method = new Action<User>(user => { UserList.Insert(0, user); });
            App.NavigationService.NavigateAsync(new AddCompanyAccountsPage(method));
        }

        // END LAUNCH PAGES


        public async void ResetPassowrd()
        {
            this.UserViewModel.ClearErrors();
            IsRefreshing = true;
            var response = await ApiRepository.ResetUserPassword(this.UserViewModel.Guid);

            if (response.Error == null)
            {
                SetOperationSuccess();
                IsRefreshing = false;
            }
            else
            {
                IsRefreshing = false;
                OnResetPasswordError();
            }
        }

        private void OnResetPasswordError()
        {
            this.UserViewModel.Info = TranslationHelper.Translate("generic_error");
        }

        /// <summary>
        /// On success the list is told the guid is gone and the page closes, so IsRefreshing is
        /// only cleared on the error path; onAccountDeleted must have been set, which happens in
        /// edit mode.
        /// </summary>
        public async void DeleteAccount()
        {
            this.UserViewModel.ClearErrors();
            IsRefreshing = true;
            var response = await ApiRepository.DeleteUser(this.UserViewModel.Guid);
            
            if (response.Error == null)
            {
                onAccountDeleted(this.UserViewModel.Guid);
                await App.NavigationService.GoBack();
            }
            else
            {
                IsRefreshing = false;
                OnDeletePasswordError();
            }
        }

        private void OnDeletePasswordError()
        {
            this.UserViewModel.Info = TranslationHelper.Translate("generic_error");
        }

        /// <summary>
        /// IsEnabled is read as the state being requested: true lifts the ban and false applies it,
        /// and on failure each handler flips IsEnabled back.
        /// </summary>
        public void EnableUserORDisableUser()
        {
            if (this.UserViewModel.IsEnabled)
                RemoveBanUser();
            else
                BanUser();
        }

        private async void BanUser()
        {
            this.UserViewModel.ClearErrors();
            IsRefreshing = true;
            var response = await ApiRepository.PostBanUser(this.UserViewModel.Guid);
            
            if (response.Error == null)
            {
                SetResponseAfterUserBan(true);
                SetOperationSuccess();
                IsRefreshing = false;
            }
            else
            {
                // Undoes the toggle so the switch shows the account's real state again.
                this.UserViewModel.IsEnabled = !this.UserViewModel.IsEnabled;
                IsRefreshing = false;
                OnUserBanError();
            }
        }

        private async void RemoveBanUser()
        {
            this.UserViewModel.ClearErrors();
            IsRefreshing = true;
            var response = await ApiRepository.DeleteUserBan(this.UserViewModel.Guid);
            
            if (response.Error == null)
            {
                SetResponseAfterUserBan(false);
                SetOperationSuccess();
                IsRefreshing = false;
            }
            else
            {
                this.UserViewModel.IsEnabled = !this.UserViewModel.isEnabled;
                IsRefreshing = false;
                OnUserUnbanError();
            }
        }

        private void OnUserBanError()
        {
            this.UserViewModel.Info = TranslationHelper.Translate("generic_error");
        }

        private void OnUserUnbanError()
        {
            this.UserViewModel.Info = TranslationHelper.Translate("generic_error");
        }

        /// <summary>
        /// Mirrors the new state on the local User object and sends it with the guid to the list
        /// page; nothing is sent when there is no User.
        /// </summary>
        private void SetResponseAfterUserBan(bool banned)
        {
            var user = this.UserViewModel.User;
            if (user != null)
            {
                user.enabled = !banned;
                onUserEnabled(new Tuple<string, User>(this.UserViewModel.Guid, user));
            }
        }


        /// <summary>
        /// Sends the role at the picker's selected index as a one-element set; on success the user
        /// returned by the server replaces the list row through onUserRoleChanged.
        /// </summary>
        public async void ChangeUserRole()
        {
            this.UserViewModel.ClearErrors();
            IsRefreshing = true;
            var creation = new List<string> {AvailableRoles[AvailableRolesIndex].code};
            var response = await ApiRepository.PutUserRoles(
                this.UserViewModel.Guid, new SimpleSet<string>(creation));

            if (response.Response != null)
            {
                onUserRoleChanged(new Tuple<string, User>(
                    this.UserViewModel.Guid, response.Response));
                SetOperationSuccess();
                IsRefreshing = false;
            }
            else
            {
                IsRefreshing = false;
                OnChangeUserRoleError();
            }
        }

        private void OnChangeUserRoleError()
        {
            this.UserViewModel.Info = TranslationHelper.Translate("generic_error");
        }


        private void SetOperationSuccess()
        {
        }

        /// <summary>
        /// CallerMemberName fills in the calling member's name when none is passed; the setters
        /// here pass the name explicitly.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
