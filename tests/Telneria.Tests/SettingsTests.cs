/*
 * Exercises the account settings, app settings, subscription and company-account screens against
 * the test server. Each test logs in, opens a page from the flyout menu by its title, drives the
 * bound view model or the page's handlers on the main thread, and then checks both the UI and the
 * server's Store directly. Tests that write stored data run inside _app.Keeping, which is given
 * the collections they touch. The app-settings test puts units and culture back in a finally
 * block, because the app is shared through the App collection. The helpers cover the steps the
 * tests repeat: menu navigation, tapping a settings row by option name, reading a demo user's
 * field from the store, and reaching the Telemetry subscription group and its device names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Telneria.Models.Api;
using Telneria.Pages.Main.Flyout;
using Telneria.Helpers;
using Telneria.Pages.CompanyAccounts;
using Telneria.Models.Api.Subscriptions;
using Telneria.Pages.Settings.AppSettings;
using Telneria.Pages.Settings.User;
using Telneria.Pages.Settings.User.Subscriptions;
using Telneria.Pages.Settings.User.SubscriptionsDetails;
using Telneria.Pages.Settings.User.SubscriptionsFilters;
using Telneria.Pages.Settings.User.SubscriptionsGroup;
using SubscriptionsGroup = Telneria.Pages.Settings.User.SubscriptionsGroup.SubscriptionsGroup;
using Telneria.Server;
using Telneria.Services.Data.RestApi.network;
using Telneria.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace Telneria.Tests
{
    /// <summary>Area E: account settings, app settings, subscriptions, company accounts.</summary>
    [Collection("App")]
    public class SettingsTests
    {
        /// <summary>
        /// The demo user's key in the users collection, which the notification test also expects as
        /// the push topic name.
        /// </summary>
        private const string DemoUser = "a0000000-0000-4000-8000-000000000001";

        private readonly AppFixture _app;

        public SettingsTests(AppFixture app)
        {
            _app = app;
        }

        /// <summary>
        /// The server's data store; reads and writes here skip the app and its API, so tests can
        /// set up data and check what the app saved.
        /// </summary>
        private Store Store => _app.Server.Store;

        /// <summary>demo.user logged in; the page of the menu entry with this title.</summary>
        private async Task<T> FromTheMenu<T>(string title, string username = "demo.user", string password = "Demo#2026") where T : Page
        {
            await AppFixture.TypeCredentials(await _app.LoginPage(), username, password);
            var menu = (FlyoutMenuViewModel)(await AppFixture.InTheMenu()).Flyout.BindingContext;
            await AppFixture.OnMain(() => menu.Select(menu.MenuItems.ToList().FindIndex(i => i.Title == title)));
            return await AppFixture.Shown<T>();
        }

        private Task<UserSettingsPage> AccountSettings(string username = "demo.user", string password = "Demo#2026") =>
            FromTheMenu<UserSettingsPage>("Account settings", username, password);

        /// <summary>
        /// Looks up the rows of the named ListView and taps the one whose SettingsListOption has
        /// that OptionName.
        /// </summary>
        private static Task TapSetting(UserSettingsPage page, string list, string name) =>
            AppFixture.TapRow(page, list, o => ((SettingsListOption)o).OptionName == name);

        private static Task Until(Func<bool> condition) => AppFixture.Until(condition);

        /// <summary>
        /// The settings forms used here are bound to UserViewModel, so the test reads and sets
        /// fields and errors through it.
        /// </summary>
        private static UserViewModel Form(Page page) => (UserViewModel)page.BindingContext;

        private static Task Run(System.Windows.Input.ICommand command) => AppFixture.OnMain(() => command.Execute(null));

        /// <summary>
        /// Reads one field of the demo user's stored record as text; a missing field gives null
        /// through ?., and a stored bool reads as "true" or "false".
        /// </summary>
        private string DemoField(string field) => Store.Find(Store.Users, DemoUser)[field]?.ToString();

        // J14
        [Fact]
        public async Task AccountSettingsListTheUsersOptions()
        {
            var page = await AccountSettings();

            Assert.Equal("Demo User", page.FindByName<Label>("lblUsername").Text);
            // The lists fill asynchronously, so the test waits until the last one has its five
            // options before reading all three.
            await Until(() => page.FindByName<ListView>("overviewOther").ItemsSource?.Cast<SettingsListOption>().Count() == 5);
            var rows = new[] { "overviewPersonalData", "overviewLoginData", "overviewOther" }
                .SelectMany(l => page.FindByName<ListView>(l).ItemsSource.Cast<SettingsListOption>()).Select(o => o.OptionName);
            // One personal row, two login rows and five others give the eight names, in list
            // order.
            Assert.Equal(new[] { "Review your personal information", "Username", "Change your password", "Subscriptions",
                "Notifications", "Terms of service", "Privacy policy", "Log out" }, rows);
        }

        // J14: subscriptions are offered only where the user's role allows them
        [Fact]
        public async Task SubscriptionsAreNotOfferedWithoutThePermission() => await _app.Keeping(new[] { Store.Roles }, async () =>
        {
            // The role's permissions array is rebuilt from string copies, leaving out
            // ACCESS_SERVICE_SUBSCRIPTION. The copies are needed because a System.Text.Json node
            // that already has a parent cannot be added to another array.
            Store.Update(Store.Roles, "b0000000-0000-4000-8000-000000000001",
                r => r["permissions"] = new System.Text.Json.Nodes.JsonArray(r["permissions"]!.AsArray()
                    .Select(p => p!.ToString()).Where(p => p != "ACCESS_SERVICE_SUBSCRIPTION").Select(p => (System.Text.Json.Nodes.JsonNode)p).ToArray()));
            var page = await AccountSettings();
            // Waits until the list is set, because checking an empty or missing list would pass
            // before the options arrive.
            await Until(() => page.FindByName<ListView>("overviewOther").ItemsSource != null);

            Assert.DoesNotContain(page.FindByName<ListView>("overviewOther").ItemsSource.Cast<SettingsListOption>(),
                o => o.OptionName == "Subscriptions");
        });

        // J15
        [Fact]
        public async Task PersonalInformationIsSavedAndShown() => await _app.Keeping(new[] { Store.Users }, async () =>
        {
            var settings = await AccountSettings();
            await TapSetting(settings, "overviewPersonalData", "Review your personal information");
            var form = Form(await AppFixture.Shown<PersonalInformationsSettings>());
            // The form opens filled from the stored record.
            Assert.Equal("demo.user@telneria.example", form.Email);

            // An empty name must be refused on the spot with the required-field error, leaving the
            // page open.
            await AppFixture.OnMain(() => { form.Name = ""; form.PersonalInformationSettingsCommand.Execute(null); });
            Assert.Equal("This field is required", form.NameError);

            await AppFixture.OnMain(() =>
            {
                form.Name = "Dora";
                form.Surname = "Rossi";
                form.Phone = "3331234567";
                form.PersonalInformationSettingsCommand.Execute(null);
            });
            // A valid save returns to the settings page, whose label is then checked.
            await AppFixture.Shown<UserSettingsPage>();

            // The store holds the new values, and the header label joins name and surname.
            Assert.Equal(("Dora", "Rossi", "3331234567"), (DemoField("name"), DemoField("surname"), DemoField("phone")));
            Assert.Equal("Dora Rossi", settings.FindByName<Label>("lblUsername").Text);
        });

        // J16
        [Fact]
        public async Task TheUsernameIsChangedWithThePassword() => await _app.Keeping(new[] { Store.Users }, async () =>
        {
            await TapSetting(await AccountSettings(), "overviewLoginData", "Username");
            var form = Form(await AppFixture.Shown<ChangeUsernameSettings>());

            // With a wrong password, the error arrives later, hence the wait, and the stored
            // username must stay unchanged.
            await AppFixture.OnMain(() => { form.Username = "dora.user"; form.Password = "wrong"; form.ChangeUsernameSettingsCommand.Execute(null); });
            await Until(() => form.PasswordError != null);
            Assert.Equal("demo.user", DemoField("username"));

            await AppFixture.OnMain(() => { form.Password = "Demo#2026"; form.ChangeUsernameSettingsCommand.Execute(null); });
            await AppFixture.Shown<UserSettingsPage>();

            Assert.Equal("dora.user", DemoField("username"));
            // The in-memory logged user takes the new username as well as the store.
            Assert.Equal("dora.user", Authenticator.Get().LoggedUser.username);
        });

        // J17
        [Fact]
        public async Task ThePasswordIsChangedOnceTheOldOneIsRight() => await _app.Keeping(new[] { Store.Users }, async () =>
        {
            await TapSetting(await AccountSettings(), "overviewLoginData", "Change your password");
            var form = Form(await AppFixture.Shown<ChangePasswordSettings>());

            await AppFixture.OnMain(() =>
            {
                form.OldPassword = "Demo#2026";
                form.NewPassword = "Changed#2026";
                form.PasswordRepeat = "Changed#2027";
                form.ChangePasswordSettingsCommand.Execute(null);
            });
            // The mismatch is asserted right after the command, with no wait, so it must be
            // reported before any reply.
            Assert.Equal("The passwords do not match", form.PasswordRepeatError);

            await AppFixture.OnMain(() => { form.OldPassword = "wrong"; form.PasswordRepeat = "Changed#2026"; form.ChangePasswordSettingsCommand.Execute(null); });
            // A wrong old password is only known after the save is attempted, so the test waits
            // for the error before reading its text.
            await Until(() => form.OldPasswordError != null);
            Assert.Equal("Wrong password", form.OldPasswordError);

            await AppFixture.OnMain(() => { form.OldPassword = "Demo#2026"; form.ChangePasswordSettingsCommand.Execute(null); });
            await AppFixture.Shown<UserSettingsPage>();

            // With the right old password the new one is saved to the record's _password field.
            Assert.Equal("Changed#2026", DemoField("_password"));
        });

        // J18
        [Fact]
        public async Task NotificationPreferencesAreSavedAndThePushTopicFollowsThem() => await _app.Keeping(new[] { Store.Users }, async () =>
        {
            await TapSetting(await AccountSettings(), "overviewOther", "Notifications");
            var form = Form(await AppFixture.Shown<NotificationsPreferencesSettings>());
            // Push is on at the start, so switching it off is a real change.
            Assert.True(form.IsPushNotificationEnabled);

            await AppFixture.OnMain(() =>
            {
                form.IsPushNotificationEnabled = false;
                form.IsEmailNotificationEnabled = true;
                form.NotificationsPreferencesSettingsCommand.Execute(null);
            });
            await AppFixture.Shown<UserSettingsPage>();

            // DemoField returns the stored bools as their text, hence the comparison with strings.
            Assert.Equal(("false", "true"), (DemoField("receivePushNotifications"), DemoField("receiveEmailNotifications")));
            // With push switched off, the user's topic is no longer subscribed.
            Assert.DoesNotContain(DemoUser, Firebase.Messaging.FirebaseMessaging.Instance.SubscribedTopics);
        });

        // J19
        [Fact]
        public async Task AppSettingsKeepTheUnitsAndChangeTheLanguage()
        {
            var page = await FromTheMenu<AppSettingsPage>("App settings");
            // The current UI culture is kept so the finally block can restore it after the
            // language is changed.
            var culture = System.Globalization.CultureInfo.CurrentUICulture;
            try
            {
                await AppFixture.OnMain(() =>
                {
                    page.FindByName<RadioButton>("FahrenheitRadio").IsChecked = true;
                    page.FindByName<RadioButton>("MilesRadio").IsChecked = true;
                });
                // Choosing the Italian row changes AppResources.Culture at once, before the
                // confirm button is pressed.
                await AppFixture.TapRow(page, "LanguagesList", l => ((LanguageOption)l).Locale == "it-IT");
                Assert.Equal("it-IT", Telneria.Resources.Strings.AppResources.Culture?.Name);
                await AppFixture.OnMain(() => page.FindByName<Button>("btnConfirm").Command.Execute(null));
                await AppFixture.InTheMenu();

                // The chosen units must be kept in AppSettingsHelper after confirming.
                Assert.Equal(("FAHRENHEIT", "MILES"), (AppSettingsHelper.TemperatureUnitOfMeasure, AppSettingsHelper.DistanceUnitOfMeasure));
            }
            finally
            {
                // Shared state is restored even when an assertion fails; the culture is set on the
                // main thread because it changes the UI's strings.
                AppSettingsHelper.TemperatureUnitOfMeasure = "CELSIUS";
                AppSettingsHelper.DistanceUnitOfMeasure = "KM";
                await AppFixture.OnMain(() => Telneria.Resources.I18n.LocalizationResourceManager.Instance.SetCulture(culture));
            }
        }

        /// <summary>The subscription groups of the account, from the settings.</summary>
        private async Task<ActiveSubscriptionsSettings> Subscriptions()
        {
            await TapSetting(await AccountSettings(), "overviewOther", "Subscriptions");
            return await AppFixture.Shown<ActiveSubscriptionsSettings>();
        }

        /// <summary>The device instances of the Telemetry group.</summary>
        private async Task<SubscriptionsGroup> TelemetryGroup()
        {
            var subscriptions = await Subscriptions();
            await AppFixture.TapRow(subscriptions, "List", s => ((Subscription)s).productCode == "TELEMETRY");
            var group = await AppFixture.Shown<SubscriptionsGroup>();
            // The group's devices load after the page is shown; the Telemetry group is expected to
            // list two.
            await Until(() => Instances(group).Count == 2);
            return group;
        }

        /// <summary>
        /// Yields the device names, or an empty list while ProductsInstanceList is null, so Until
        /// can poll it without a null check.
        /// </summary>
        private static List<string> Instances(SubscriptionsGroup group) =>
            ((SubscriptionsViewModel)group.BindingContext).ProductsInstanceList?.Select(i => i.entityName).ToList() ?? new List<string>();

        // J20
        [Fact]
        public async Task MySubscriptionsShowEachGroupWithItsCounts()
        {
            var page = await Subscriptions();
            var list = (SubscriptionsViewModel)page.BindingContext;
            // Waits for the groups to load; the test data holds a single group, so Single below
            // holds.
            await Until(() => list.SubscriptionsList?.Count > 0);

            var telemetry = list.SubscriptionsList.Single();
            // Name, valid count and expired count are compared together as one tuple.
            Assert.Equal(("Telemetry service", 2, 0), (telemetry.productName, telemetry.numberOfValidProducts, telemetry.numberOfExpiredProducts));
        }

        // J21
        [Fact]
        public async Task AGroupsDevicesAreSearchedAndFiltered()
        {
            var group = await TelemetryGroup();
            // Sorted first, so the check does not depend on the order the server returns.
            Assert.Equal(new[] { "SC4-123456", "SC4-123457" }, Instances(group).OrderBy(n => n));

            await AppFixture.Tap(group, "OnFilterButtonPressed");
            var filters = await AppFixture.Shown<SubscriptionsFilter>();
            var form = (SubscriptionsFilterViewModel)filters.BindingContext;
            // Of the two names, only SC4-123456 contains "3456", because the other one ends in
            // 3457.
            await AppFixture.OnMain(() => form.SearchBarText = "3456");
            await AppFixture.Tap(filters, "OnApplyButtonClicked");
            await AppFixture.Shown<SubscriptionsGroup>();
            await Until(() => Instances(group).SequenceEqual(new[] { "SC4-123456" }));
            // A filter in force switches the group's icon to the active one.
            Assert.Equal("ic_action_filter_active", ((SubscriptionsGroupViewModel)group.BindingContext).FilterImage);

            await AppFixture.Tap(group, "OnFilterButtonPressed");
            await AppFixture.Shown<SubscriptionsFilter>();
            // The filter page and view model from the first opening are reused. The search is
            // cleared and only the expiry-date filter is set.
            await AppFixture.OnMain(() => { form.SearchBarText = ""; form.IsExpirationDateChecked = true; form.SelectedDate = new DateTime(2027, 1, 1); });
            await AppFixture.Tap(filters, "OnApplyButtonClicked");
            await AppFixture.Shown<SubscriptionsGroup>();
            await Until(() => Instances(group).SequenceEqual(new[] { "SC4-123457" }));
        }

        // J21: the expired status lists the devices whose plan has expired.
        [Fact]
        public async Task TheExpiredStatusListsTheExpiredDevices() => await _app.Keeping(new[] { "serviceInstances" }, async () =>
        {
            // Marks the second device's plan as expired in the store before the group loads.
            Store.Update("serviceInstances", "ee000000-0000-4000-8000-000000123457", i => i["plan"]!["status"] = "EXPIRED");
            var group = await TelemetryGroup();
            await AppFixture.Tap(group, "OnFilterButtonPressed");
            var filters = await AppFixture.Shown<SubscriptionsFilter>();
            // Following the test's name, the third picker entry is taken to be the expired status.
            await AppFixture.OnMain(() => AppFixture.Find<Picker>(filters).Single().SelectedIndex = 2);
            await AppFixture.Tap(filters, "OnApplyButtonClicked");
            await AppFixture.Shown<SubscriptionsGroup>();
            await Until(() => Instances(group).SequenceEqual(new[] { "SC4-123457" }));
        });

        // J22
        [Fact]
        public async Task APlanIsOrderedForADeviceAndAnActiveOneDismissed() => await _app.Keeping(new[] { "serviceInstances" }, async () =>
        {
            // The same expired plan is set here, so the details page offers plan options for that
            // device.
            Store.Update("serviceInstances", "ee000000-0000-4000-8000-000000123457", i => i["plan"]!["status"] = "EXPIRED");
            var group = await TelemetryGroup();
            await AppFixture.TapRow(group, "List", i => ((ServiceInstance)i).entityName == "SC4-123457");
            var details = await AppFixture.Shown<SubscriptionDetails>();
            var plan = (SubscriptionDetailsViewModel)details.BindingContext;
            Assert.True(plan.IsPlanOptionsLayoutVisible);
            // The yearly option is picked from the plan's own list by name.
            await AppFixture.OnMain(() => plan.SelectedPlanOption = plan.PlanOptions.Single(o => o.name == "YEARLY"));

            await AppFixture.Tap(details, "OnActivationButtonClicked");
            // The order review is shown only after the activation request completes, so the test
            // waits for it.
            await Until(() => plan.IsReviewOrderVisible);

            var ordered = Store.Find("serviceInstances", "ee000000-0000-4000-8000-000000123457")["plan"]!;
            // The store records the yearly plan as requested.
            Assert.Equal(("YEARLY", "REQUESTED"), (ordered["plan"]!.ToString(), ordered["status"]!.ToString()));
            // Ordering also opens the shop's cart page, which the screen log records.
            Assert.Contains(Screen.Lines, l => l.Contains("open: https://shop.example/cart/"));
            // A requested plan has no billing date yet: it is not offered to be dismissed.
            Assert.False(AppFixture.Look(() => AppFixture.Find<Button>(details).Any(b => b.IsVisible && b.Text == "Dismiss subscription")));
            await AppFixture.Tap(details, "OnBackButtonPressed");
            await AppFixture.Shown<SubscriptionsGroup>();

            // The first device still has an active plan, so its details offer the dismiss layout.
            await AppFixture.TapRow(group, "List", i => ((ServiceInstance)i).entityName == "SC4-123456");
            details = await AppFixture.Shown<SubscriptionDetails>();
            Assert.True(((SubscriptionDetailsViewModel)details.BindingContext).IsDismissSubscriptionLayoutVisible);
            // The paid plan's invoice opens in the browser.
            await Until(() => AppFixture.Find<Button>(details).Any(b => b.Text == "Invoice" && b.IsVisible));
            await AppFixture.Tap(details, "OnCurrentPlanInvoiceIconClicked");
            string invoice = null;
            // The assignment inside the lambda keeps the last logged invoice link, to be used once
            // the wait ends.
            await Until(() => (invoice = Screen.Lines.LastOrDefault(l => l.StartsWith("[screen] open: ") && l.Contains("/invoices/"))) != null);
            // The log prefix is cut off, and the fetched invoice must name the device.
            Assert.Contains("SC4-123456", await new System.Net.Http.HttpClient().GetStringAsync(invoice.Substring("[screen] open: ".Length)));
            // The end date is read before dismissing and formatted as the alert is expected to
            // show it.
            var ends = ((SubscriptionDetailsViewModel)details.BindingContext).Instance.plan.nextBilling!.Value.ToShortDateString();
            await AppFixture.Tap(details, "OnDismissSubscriptionButtonClicked");
            // Dismissing sets the stored plan status to CANCELLED; the test waits for that before
            // checking the alert.
            await Until(() => Store.Find("serviceInstances", "ee000000-0000-4000-8000-000000123456")["plan"]!["status"]!.ToString() == "CANCELLED");
            Assert.Contains(Screen.Lines, l => l.StartsWith(
                $"[screen] alert: \"Active subscriptions of SC4-123456\" \"The subscription of SC4-123456 will end on {ends}. Dismiss it?\""));
        });

        // J23
        [Fact]
        public async Task CompanyAccountsAreAddedChangedAndDeleted() => await _app.Keeping(new[] { Store.Users }, async () =>
        {
            var list = await FromTheMenu<CompanyAccountsPage>("Company accounts");
            var users = list.ViewModel.UserList;
            // Four users are listed before the new account is added.
            await Until(() => users.Count == 4);

            await AppFixture.OnMain(() => list.FindByName<Button>("btnAdd").Command.Execute(null));
            var add = await AppFixture.Shown<AddCompanyAccountsPage>();
            var form = add.ViewModel;
            // The role picker can only be filled once the roles have loaded.
            await Until(() => form.AvailableRoles?.Count > 1);
            var confirm = add.FindByName<Button>("btnConfirm");
            await AppFixture.OnMain(() =>
            {
                (form.UserViewModel.Name, form.UserViewModel.Surname, form.UserViewModel.Email) = ("Anna", "Bianchi", "demo.user@telneria.example");
                add.FindByName<Picker>("RolePicker").SelectedIndex = form.AvailableRoles.FindIndex(r => r.code == "ROLE_TECHNICIAN");
                // The button's CommandParameter is passed, just as a real tap would pass it.
                confirm.Command.Execute(confirm.CommandParameter);
            });
            Assert.Equal("You cannot use your own e-mail address", form.UserViewModel.EmailError);
            await AppFixture.OnMain(() => { form.UserViewModel.Email = "anna.bianchi@telneria.example"; confirm.Command.Execute(confirm.CommandParameter); });
            await AppFixture.Shown<CompanyAccountsPage>();
            // The new account is expected first in the list.
            Assert.Equal("Anna Bianchi", users[0].NameAndSurname);
            // The new record is found by e-mail because its key is chosen by the server.
            var anna = Store.FindBy(Store.Users, u => u["email"]?.ToString() == "anna.bianchi@telneria.example");
            Assert.Equal("ROLE_TECHNICIAN", anna["roles"]![0]!.ToString());

            await Task.Delay(600);
            // After a pause, the first row, which is the new account, is tapped to open its edit
            // page.
            await AppFixture.OnMain(() => list.FindByName<ListView>("UsersList").NotifyRowTapped(0, null));
            var edit = await AppFixture.Shown<EditCompanyAccountsPage>();
            await Until(() => edit.ViewModel.AvailableRoles?.Count > 1);
            // The edit page shows the account's enabled state and where a new password would be
            // sent.
            Assert.Superset(new HashSet<string> { "The account of Anna Bianchi is enabled: it can log in", "A new password will be sent to anna.bianchi@telneria.example" },
                AppFixture.Texts(edit).ToHashSet());
            await AppFixture.OnMain(() => edit.ViewModel.AvailableRolesIndex = edit.ViewModel.AvailableRoles.FindIndex(r => r.code == "ROLE_ADMIN"));
            await AppFixture.Tap(edit, "OnChangeRoleClicked");
            // The role change reaches the store through the change-role handler.
            await Until(() => Store.Find(Store.Users, Store.Key(anna))["roles"]![0]!.ToString() == "ROLE_ADMIN");

            await AppFixture.OnMain(() => edit.FindByName<Switch>("EnabledSwitch").IsToggled = false);
            // Turning the switch off disables the stored account, and the list's row follows.
            await Until(() => Store.Find(Store.Users, Store.Key(anna))["enabled"]!.GetValue<bool>() == false);
            await Until(() => !users[0].enabled);

            // The old password is kept so the test can check that a reset replaces it.
            var password = Store.Find(Store.Users, Store.Key(anna))["_password"]?.ToString();
            await AppFixture.Tap(edit, "OnResetPasswordClicked");
            await Until(() => Store.Find(Store.Users, Store.Key(anna))["_password"]?.ToString() != password);

            await AppFixture.Tap(edit, "OnDeleteClicked");
            await AppFixture.Shown<CompanyAccountsPage>();
            // After deleting, the record is gone from both the store and the list.
            Assert.Null(Store.Find(Store.Users, Store.Key(anna)));
            Assert.DoesNotContain(users, u => u.guid == Store.Key(anna));
        });
    }
}
