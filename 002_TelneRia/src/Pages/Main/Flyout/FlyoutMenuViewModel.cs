/*
 * Builds the main menu from the logged-in user's permissions and drives the page that holds it
 * through IFlyoutMenuMask. InitItemList fills MenuItems, shows the first entry that opens a page
 * as the detail, and then opens a notification left pending at launch. It needs a logged-in user,
 * because it reads the user's company, and it must run before Select, which indexes MenuItems. A
 * tap either wraps a new page in a NavigationPage as the detail, or hides the menu and runs the
 * entry's action. Alert polling switches the hamburger icon and sets the badge on the settings
 * entry that InitItemList keeps in AlertItem.
 */
using System;
using System.Collections.ObjectModel;
using System.Reflection;
using Telneria.Helpers;
using Telneria.Pages.CompanyAccounts;
using Telneria.Pages.Discovery;
using Telneria.Pages.Locations;
using Telneria.Pages.NotificationsCenter;
using Telneria.Pages.Productivity;
using Telneria.Pages.Settings.AppSettings;
using Telneria.Pages.Settings.User;
using Telneria.Services.Permissions;
using Telneria.ViewModels.AssociationProcess;
using Telneria.Services.Data.RestApi.network;
using Telneria.ViewModels;
using Xamarin.Forms;

namespace Telneria.Pages.Main.Flyout
{
    /// <summary>
    /// The main menu: who is logged in, the entries the user's permissions allow, the alert badge
    /// and the app version.
    /// </summary>
    public class FlyoutMenuViewModel : BaseViewModel
    {
        private const string DRAWER_ICON = "baseline_drawer_base_24px";
        private const string DRAWER_ALERT_ICON = "baseline_drawer_notifications_24px";
        /// <summary>
        /// Time between two alert checks once polling has started.
        /// </summary>
        private static readonly TimeSpan ALERTS_POLLING = TimeSpan.FromMinutes(5);

        private readonly IFlyoutMenuMask _mask;
        private ImageSource _hamburgerIconSource = DRAWER_ICON;
        /// <summary>
        /// Set while the polling timer runs, so a second StartLookingForAlerts call starts no
        /// second timer.
        /// </summary>
        private bool _lookingForAlerts;

        public FlyoutMenuViewModel(IFlyoutMenuMask mask)
        {
            _mask = mask;
        }

        public string Username
        {
            get
            {
                var user = Authenticator.Get().LoggedUser;
                // Trim drops the space left when one part is empty: name "Ana" with an empty
                // surname gives "Ana".
                return user == null ? string.Empty : $"{user.name} {user.surname}".Trim();
            }
        }

        public string Email => Authenticator.Get().LoggedUser?.email ?? string.Empty;

        /// <summary>
        /// Without the attribute, the result is just "v".
        /// </summary>
        public string Version => "v" + typeof(FlyoutMenuViewModel).Assembly
            .GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;

        public ImageSource HamburgerIconSource
        {
            get => _hamburgerIconSource;
            set => SetValue(ref _hamburgerIconSource, value);
        }

        public ObservableCollection<FlyoutMenuItem> MenuItems { get; } = new ObservableCollection<FlyoutMenuItem>();

        /// <summary>The settings entry, which carries the alert badge.</summary>
        private FlyoutMenuItem AlertItem { get; set; }

        /// <summary>The entries, in menu order, as far as the user's permissions allow.</summary>
        public void InitItemList()
        {
            // Read once here; the association action below still uses this company when it is
            // tapped later.
            var company = Authenticator.Get().LoggedUser.company;
            MenuItems.Clear();
            if (PermissionsService.PermitsDiscoveryAccess)
                Add("base_drawer_equipment_discovery_text", "ic_tower", () => new DiscoveryPage());
            if (PermissionsService.PermitsLocationsListAccess)
                Add("generic_locations", "ic_location", () => new LocationsPage());
            if (PermissionsService.PermitsProductivityAccess)
                Add("generic_productivity", "ic_gold_medal", () => new ProductivityPage());
            if (PermissionsService.PermitsAssociationProccessAccess)
                Add("generic_associate_device", "ic_add", action: () => new AssociationProcessViewModel(
                    company.IsQuavalix() ? AssociationProcessViewModel.Mode.MANUFACTURER : AssociationProcessViewModel.Mode.DEFAULT));
            if (PermissionsService.PermitsDeviceReclaim)
                Add("generic_reclaim_device", "ic_add", action: () => new AssociationProcessViewModel(AssociationProcessViewModel.Mode.RECLAIM));
            if (PermissionsService.PermitsCompanyAccountsAccess)
                Add("generic_company_accounts", "ic_user_information", () => new CompanyAccountsPage());
            Add("generic_notifications", "ic_notification", () => new NotificationsCenterPage());
            // Kept so CheckAlerts can set the badge of this entry.
            AlertItem = Add("base_drawer_account_settings_text", "ic_settings", () => new UserSettingsPage());
            Add("generic_app_settings", "ic_settings", () => new AppSettingsPage());
            Add("generic_logout", "ic_generic_exit", action: async () => await Authenticator.Get().LogoutAndGoToLogin());

            // The first entry that opens a page is shown first.
            foreach (var item in MenuItems)
            {
                if (item.CreatePage != null)
                {
                    // At least one entry opens a page, because the notifications entry is always
                    // added, so a detail is always set.
                    _mask.SetDetail(new NavigationPage(item.CreatePage()));
                    break;
                }
            }

            // The app was opened from a notification: now that the user is in, it is shown.
            if (App.PendingNotification != null)
            {
                App.OpenNotification(App.PendingNotification);
                // Cleared so the notification opens only once.
                App.PendingNotification = null;
            }
        }

        private FlyoutMenuItem Add(string titleKey, string icon, Func<Page> createPage = null, Action action = null)
        {
            var item = new FlyoutMenuItem(TranslationHelper.Translate(titleKey), icon, createPage, action);
            MenuItems.Add(item);
            return item;
        }

        public void Select(int index)
        {
            var item = MenuItems[index];
            // Each tap builds a new page, so whatever the previous detail page held is dropped.
            if (item.CreatePage != null)
                _mask.SetDetail(new NavigationPage(item.CreatePage()));
            else
            {
                // The menu closes before the action runs, for example before logout moves to the
                // login page.
                _mask.Hide();
                item.Action?.Invoke();
            }
        }

        /// <summary>Checks for alerts now and every few minutes while someone is logged in.</summary>
        public void StartLookingForAlerts()
        {
            if (_lookingForAlerts)
                return;

            _lookingForAlerts = true;
            CheckAlerts();
            // The timer repeats while the callback returns true. After logout, the next tick sees
            // no user, returns false and clears the flag, so a later login can start polling
            // again.
            Device.StartTimer(ALERTS_POLLING, () =>
            {
                _lookingForAlerts = Authenticator.Get().LoggedUser != null;
                if (_lookingForAlerts)
                    CheckAlerts();
                return _lookingForAlerts;
            });
        }

        private async void CheckAlerts()
        {
            var info = await AppAlertEngine.Get().CheckForAlerts();
            // The icon names are turned into ImageSource values through the string conversion.
            HamburgerIconSource = info.ExpiredSubs ? DRAWER_ALERT_ICON : DRAWER_ICON;
            if (AlertItem != null)
                AlertItem.DotText = info.ExpiredSubs ? " " : string.Empty;
        }
    }
}
