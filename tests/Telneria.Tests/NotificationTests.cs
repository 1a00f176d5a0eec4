/*
 * Drives alarm push notifications end to end in the running app. Each test builds a Bundle shaped
 * like a Firebase data message and feeds it to FirebaseNotificationsService, then checks the
 * posted notice, the notifications centre, the alarm page and its cards. LoggedIn types the demo
 * credentials and returns the flyout's view model, so later steps can select menu entries. Push
 * changes only the username and whether a type is sent, which is how the tests tell which messages
 * produce a notice. Two tests clear the in-memory user by reflection and restart the app with a
 * stored alarm notice, to act like a freshly started process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Firebase.Messaging;
using Telneria.Droid;
using Telneria.Pages;
using Telneria.Pages.Equipment;
using Telneria.Pages.Equipment.AlarmDetails;
using Telneria.Pages.Locations;
using Telneria.Pages.Main.Flyout;
using Telneria.Pages.NotificationsCenter;
using Telneria.Pages.Settings.User.SubscriptionsTrial;
using Telneria.Services.Data.RestApi.network;
using Telneria.Templates.ValbeVan;
using Telneria.ViewModels;
using Telneria.ViewModels.Notifications;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace Telneria.Tests
{
    /// <summary>Area L: push notifications about alarms, from the message to the alarm shown.</summary>
    [Collection("App")]
    public class NotificationTests
    {
        /// <summary>
        /// Keys shared with the test server's data. The user's key is also the push topic name, as
        /// the from field and the topic assertions show.
        /// </summary>
        private const string DEMO_USER_GUID = "a0000000-0000-4000-8000-000000000001";
        private const string ALARM = "aa000000-0000-4000-8000-000000000001";
        private const string EQUIPMENT = "40000000-0000-4000-8000-000000000001";
        private const string LOCATION = "10000000-0000-4000-8000-000000000001";

        /// <summary>
        /// Given by xUnit through the App collection, so every class in that collection works
        /// against the same app and server.
        /// </summary>
        private readonly AppFixture _app;

        public NotificationTests(AppFixture app)
        {
            _app = app;
        }

        /// <summary>
        /// Reaches the menu's view model through the flyout page's BindingContext once the menu is
        /// shown.
        /// </summary>
        private async Task<FlyoutMenuViewModel> LoggedIn()
        {
            await AppFixture.TypeCredentials(await _app.LoginPage(), "demo.user", "Demo#2026");
            return (FlyoutMenuViewModel)(await AppFixture.InTheMenu()).Flyout.BindingContext;
        }

        /// <summary>
        /// Runs on the Android host because Bundle and RemoteMessage are Android objects. Only the
        /// username and the presence of type ALARM vary, so a test can send a message meant for
        /// another user, or one with no type, and check that nothing is posted.
        /// </summary>
        private static Task Push(string username, bool withType = true) => AndroidHost.InvokeAsync(() =>
        {
            var data = new Bundle();
            data.PutString("from", "/topics/" + DEMO_USER_GUID);
            data.PutString("title", "Temperature alarm");
            data.PutString("body", "Cabinet above 8 °C");
            data.PutString("username", username);
            if (withType)
                data.PutString("type", "ALARM");
            data.PutString("alarmGuid", ALARM);
            data.PutString("equipmentGuid", EQUIPMENT);
            data.PutString("locationGuid", LOCATION);
            // A new service instance gets the message directly, as if Firebase had delivered it.
            new FirebaseNotificationsService().OnMessageReceived(new RemoteMessage(data));
        });

        // J89
        [Fact]
        public async Task TheUsersTopicIsSubscribedAtLoginAndDroppedAtLogout()
        {
            var menu = await LoggedIn();
            Assert.Contains(DEMO_USER_GUID, FirebaseMessaging.Instance.SubscribedTopics);

            // The last menu entry is used as logout. Once the login page is back, the user's topic
            // must no longer be subscribed.
            await AppFixture.OnMain(() => menu.Select(menu.MenuItems.Count - 1));
            await AppFixture.Shown<LoginPage>();
            Assert.DoesNotContain(DEMO_USER_GUID, FirebaseMessaging.Instance.SubscribedTopics);
        }

        // J83, J84, J85
        [Fact]
        public async Task AnAlarmPushIsPostedOpensItsAlarmAndStaysInTheCentre()
        {
            var menu = await LoggedIn();
            // The centre is picked by its title, not by a fixed index, so reordering the menu does
            // not break the test.
            await AppFixture.OnMain(() => menu.Select(menu.MenuItems.IndexOf(menu.MenuItems.Single(i => i.Title == "Notifications"))));
            var centrePage = await AppFixture.Shown<NotificationsCenterPage>();
            Assert.Equal("Notifications", AppFixture.Look(() => ((Label)NavigationPage.GetTitleView(centrePage)).Text));
            Assert.Contains("No notifications", AppFixture.Texts(centrePage));
            // The count is taken before pushing because notices from earlier tests stay in Posted.
            var before = NotificationManager.Posted.Count;

            await Push("someone.else");
            await Push("demo.user", withType: false);
            // Neither the message for another username nor the one without a type may post a
            // notice.
            Assert.Equal(before, NotificationManager.Posted.Count);

            await Push("demo.user");
            // Posted pairs a key, later used to tap the notice, with the built notification; Last
            // is the one from the valid push.
            var posted = NotificationManager.Posted.Last();
            Assert.Equal("Temperature alarm", posted.Value.ContentTitle);

            // The notice is kept as it is posted; the centre is opened a moment later.
            var centre = new NotificationCenterViewModel();
            // Polls a fresh centre view model every 50 ms until the alarm's entry appears or
            // AppFixture.Limit runs out. A timeout shows up as the failing Contains below.
            for (var end = DateTime.UtcNow + AppFixture.Limit; DateTime.UtcNow < end && !centre.Notifications.Any(n => n.AlarmGuid == ALARM);)
            {
                await Task.Delay(50);
                await centre.Load();
            }
            Assert.Contains(centre.Notifications, n => n.AlarmGuid == ALARM && n.IsClickable);

            await NotificationManager.Tap(posted.Key);
            var page = await AppFixture.Shown<NotificationPage>();
            var alarm = (AlarmNotificationViewModel)page.BindingContext;
            // The page is shown before its alarm is fetched, so the test waits for Loaded before
            // reading HasAlarm and Equipment.
            await AppFixture.Until(() => alarm.Loaded);
            Assert.True(alarm.HasAlarm);
            Assert.Equal(EQUIPMENT, alarm.Equipment.core.guid);

            // Seen, the alarm's notification leaves the centre.
            await centre.Load();
            Assert.DoesNotContain(centre.Notifications, n => n.AlarmGuid == ALARM);
        }

        // J84: the notice is tapped while the app is not running.
        [Fact]
        public async Task ANoticeTappedWhileTheAppIsClosedOpensItsAlarmOnceInTheMenu()
        {
            await LoggedIn();
            // A new process holds no user in memory: only what the phone kept.
            typeof(Authenticator).GetProperty(nameof(Authenticator.LoggedUser))!.SetValue(Authenticator.UnsafeGet(), null);

            // Restarts with a notice built from the three keys. The menu must come up first, with
            // the alarm page shown on top of it.
            await _app.Start(AppFixture.AlarmNotice(ALARM, EQUIPMENT, LOCATION));
            await AppFixture.InTheMenu();
            var alarm = (AlarmNotificationViewModel)(await AppFixture.Shown<NotificationPage>()).BindingContext;
            await AppFixture.Until(() => alarm.Loaded);
            Assert.Equal(EQUIPMENT, alarm.Equipment.core.guid);
        }

        // J84: the stored login the notice was sent to is refused at the start (the back-end restarted)
        [Fact]
        public async Task ANoticeOfARefusedLoginIsNotOpenedForAnotherUser()
        {
            await LoggedIn();
            typeof(Authenticator).GetProperty(nameof(Authenticator.LoggedUser))!.SetValue(Authenticator.UnsafeGet(), null);
            // Offline runs an empty action with tokensLost set. After the restart, the test
            // expects the login page instead of the menu.
            await _app.Offline(() => Task.CompletedTask, tokensLost: true);

            await _app.Start(AppFixture.AlarmNotice(ALARM, EQUIPMENT, LOCATION));
            var login = (UserViewModel)(await AppFixture.Shown<LoginPage>()).BindingContext;
            // Only log lines written after this point are checked, so earlier tests that opened
            // NotificationPage do not count.
            var before = Screen.Lines.Count;
            // A different user logs in, then gets past the trial page with Later and the left
            // button of its confirmation dialog.
            await AppFixture.TypeCredentials(login, "customer.user", "Customer#1");
            await AppFixture.Tap(await AppFixture.Shown<SubscriptionTrialPage>(), "OnLaterClicked");
            var later = await AppFixture.Popup<FancyAlertDialog>();
            await AppFixture.OnMain(() => later.OnLeftButtonTapped(null, EventArgs.Empty));
            await AppFixture.InTheMenu();
            // A second's wait, then an empty main-thread call, lets navigation queued after the
            // menu appeared run before the log is read.
            await Task.Delay(1000);
            await AppFixture.OnMain(() => { });
            // The notice was sent to demo.user, so its alarm page must not open for this user.
            Assert.DoesNotContain(Screen.Lines.Skip(before), l => l.Contains("NotificationPage"));
        }

        // J86 (the alarm closed at 11:20)
        [Fact]
        public async Task TheAlarmNotificationsCardsOpenTheAlarmTheLocationAndTheEquipment() => await _app.Keeping(new[] { "alarms" }, async () =>
        {
            // The closure is written in the store before login, so the alarm that is loaded is
            // already closed.
            _app.Server.Store.Update("alarms", ALARM, a => a["closureDate"] = "2026-01-12T11:20:00+01:00");
            await LoggedIn();
            await Push("demo.user");
            await NotificationManager.Tap(NotificationManager.Posted.Last().Key);
            var page = await AppFixture.Shown<NotificationPage>();
            var alarm = (AlarmNotificationViewModel)page.BindingContext;
            await AppFixture.Until(() => alarm.Loaded);
            // NotificationContent holds exactly one child, the alarm view whose cards are tapped
            // below.
            var view = (AlarmNotificationView)page.FindByName<StackLayout>("NotificationContent").Children.Single();
            Assert.Equal(LOCATION, alarm.Location.core.guid);
            // The location's card tells its type.
            Assert.Contains("Bar", AppFixture.Texts(view));
            // The closure time set in the store must appear in the formatted date.
            Assert.Contains("11:20", alarm.Alarm.FormattedClosureDate);
            // Both expected lines are built from the alarm's own values, so the check does not
            // depend on a date format.
            Assert.Superset(new HashSet<string> { "Location time: " + alarm.Alarm.DateAlarm, "Closed on " + alarm.Alarm.FormattedClosureDate },
                AppFixture.Texts(view).ToHashSet());

            await AppFixture.Tap(view, "AlarmDetails");
            await AppFixture.Shown<AlarmDetailsPage>();
            // A pause lets the pushed page settle before going back; the same wait is repeated for
            // the location page.
            await Task.Delay(600);
            await Screen.PressBackAsync();
            await AppFixture.Shown<NotificationPage>();

            await AppFixture.Tap(view, "OnLocationCardTapped");
            await AppFixture.Shown<LocationsDetailPage>();
            await Task.Delay(600);
            await Screen.PressBackAsync();
            await AppFixture.Shown<NotificationPage>();

            // The equipment card is read through Look and tapped itself, since OnCardTapped
            // belongs to the card, not to the alarm view.
            await AppFixture.Tap(AppFixture.Look(() => view.FindByName<StackLayout>("EquipmentContainer").Children.Single()), "OnCardTapped");
            await AppFixture.Shown<EquipmentTabbedPage>();
        });
    }
}
