/*
 * Drives the app's alarm screens end to end through the shared AppFixture. Each test logs in as
 * demo.user and delivers an alarm notice to MainActivity. From the notification page it walks to
 * the alarm's details, the equipment's alarm list or the equipment's move to another location. The
 * helpers Details, AlarmsList and Movement all start from Notice, so every test begins with a new
 * install and a fresh login. Tests that change server data run inside Keeping, which puts the
 * named collections back afterwards. Checks poll view models on the main thread through Until and
 * read the server's records directly from its Store.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Telneria.Pages.Equipment;
using Telneria.Pages.Equipment.AlarmDetails;
using Telneria.Pages.NotificationsCenter;
using Telneria.Server;
using Telneria.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace Telneria.Tests
{
    /// <summary>Area I: the alarms of an equipment, their resolution, and moving an equipment.</summary>
    [Collection("App")]
    public class AlarmTests
    {
        /// <summary>
        /// Ids of the alarm, its equipment and that equipment's location, passed as the notice's
        /// intent extras; Movement asserts this location is not offered as a destination.
        /// </summary>
        private const string Alarm = "aa000000-0000-4000-8000-000000000001",
            Equipment = "40000000-0000-4000-8000-000000000001",
            Location = "10000000-0000-4000-8000-000000000001";

        private readonly AppFixture _app;

        public AlarmTests(AppFixture app)
        {
            _app = app;
        }

        /// <summary>
        /// Rereads _app.Server on each use, so after Offline starts a new server this points at the
        /// new handle's Store.
        /// </summary>
        private Store Store => _app.Server.Store;

        /// <summary>demo.user logged in taps the notice of this alarm: its notification page.</summary>
        private async Task<AlarmNotificationView> Notice(string alarm = Alarm)
        {
            // LoginPage ends any running app and deletes the kept login and preferences, so each
            // Notice starts from a new install.
            await AppFixture.TypeCredentials(await _app.LoginPage(), "demo.user", "Demo#2026");
            await AppFixture.InTheMenu();
            // The notice goes as a new intent to the running MainActivity, which is why the menu
            // must already be up.
            await AppFixture.TapAlarmNotice(alarm, Equipment, Location);
            var page = await AppFixture.Shown<NotificationPage>();
            // The content is read only after Loaded; Single throws unless the notification holds
            // exactly one view.
            await AppFixture.Until(() => ((ViewModels.Notifications.AlarmNotificationViewModel)page.BindingContext).Loaded);
            return (AlarmNotificationView)page.FindByName<StackLayout>("NotificationContent").Children.Single();
        }

        /// <summary>The details page of the alarm, from its notice.</summary>
        private async Task<EquipmentAlarmDetailsViewModel> Details(string alarm = Alarm)
        {
            // Tap waits 600 ms, then invokes the notice view's private handler named AlarmDetails
            // by reflection.
            await AppFixture.Tap(await Notice(alarm), "AlarmDetails");
            var details = (EquipmentAlarmDetailsViewModel)(await AppFixture.Shown<AlarmDetailsPage>()).BindingContext;
            // Loaded alone is not enough: the details are read only once Alarm is also set.
            await AppFixture.Until(() => details.Loaded && details.Alarm != null);
            return details;
        }

        /// <summary>
        /// Returns the server's stored record; an unset field indexes to null, which the tests poll
        /// until it is filled.
        /// </summary>
        private System.Text.Json.Nodes.JsonNode Stored(string alarm = Alarm) => Store.Find("alarms", alarm);

        // J59
        [Fact]
        public async Task AnAlarmGetsAWorkOrderANoteAndIsClosed() => await _app.Keeping(new[] { "alarms" }, async () =>
        {
            var details = await Details();
            var page = (AlarmDetailsPage)Screen.CurrentPage;
            Assert.True(details.IsOpenAlarm);

            // All three steps go through the same OnCloseAlarmClicked handler. The toggle run just
            // before each tap picks what it does: manage (a work order), add a note, or close.
            await AppFixture.OnMain(() => { details.ToggleManageAlarm.Execute(null); details.NoteWorkOrder = "Send a technician"; });
            await AppFixture.Tap(page, "OnCloseAlarmClicked");
            await AppFixture.Until(() => Stored()["workOrder"] != null && details.IsInWorkAlarm);

            await AppFixture.OnMain(() => { details.ToggleAddNote.Execute(null); details.NoteWorkOrder = "Technician on the way"; });
            await AppFixture.Tap(page, "OnCloseAlarmClicked");
            await AppFixture.Until(() => details.Notes?.Count == 2);

            await AppFixture.OnMain(() => details.ToggleCloseAlarm.Execute(null));
            await AppFixture.Tap(page, "OnCloseAlarmClicked");
            await AppFixture.Until(() => Stored()["closureDate"] != null && details.IsClosedAlarm);
            // The alert is matched on the screen log's line prefix, so any text after the quoted
            // message is ignored.
            await AppFixture.Until(() => Screen.Lines.Any(l => l.StartsWith("[screen] alert: \"Success\" \"The alarm has been closed.\"")));
        });

        // J59: ignoring an alarm closes it as a false alarm, and says so
        [Fact]
        public async Task AnIgnoredAlarmIsClosed() => await _app.Keeping(new[] { "alarms" }, async () =>
        {
            var details = await Details("aa000000-0000-4000-8000-000000000002");
            // Screen.Lines keeps earlier alerts, so only lines logged after this count are
            // checked.
            var before = Screen.Lines.Count;

            await AppFixture.Tap(Screen.CurrentPage, "onIgnoreAlarmClicked");
            await AppFixture.Until(() => Stored("aa000000-0000-4000-8000-000000000002")["closureDate"] != null);
            await AppFixture.Until(() => Screen.Lines.Skip(before).Any(l => l.StartsWith("[screen] alert: \"Success\" \"The alarm has been ignored and closed.\"")));
            // The confirmation warning must appear too; it is checked only after the success alert
            // is seen, so it is already logged.
            Assert.Contains(Screen.Lines.Skip(before), l => l.StartsWith("[screen] alert: \"Warning\" \"Ignore this alarm? It will be closed as a false alarm.\""));
        });

        /// <summary>The equipment's alarms list, from its page's alarm widget.</summary>
        private async Task<Pages.Equipment.AlarmsList.AlarmsListPage> AlarmsList()
        {
            var notice = await Notice();
            // Look reads the equipment card on the main thread; Single requires exactly one card
            // in the container.
            await AppFixture.Tap(AppFixture.Look(() => notice.FindByName<StackLayout>("EquipmentContainer").Children.Single()), "OnCardTapped");
            var equipment = await AppFixture.Shown<EquipmentTabbedPage>();
            Pages.Equipment.Widget.EquipmentAlarmWidget widget = null;
            // The widget is assigned inside the condition, so the instance found is kept for the
            // command below.
            await AppFixture.Until(() => (widget = AppFixture.All(equipment).OfType<Pages.Equipment.Widget.EquipmentAlarmWidget>().FirstOrDefault()) != null);
            // This pause matches the 600 ms that Tap waits before acting.
            await Task.Delay(600);
            await AppFixture.OnMain(() => ((AlarmsWidgetViewModel)widget.BindingContext).AlarmsEquipmentTappedCommand.Execute(null));
            return await AppFixture.Shown<Pages.Equipment.AlarmsList.AlarmsListPage>();
        }

        // J57
        [Fact]
        public async Task TheAlarmWidgetListsTheEquipmentsAlarms()
        {
            var page = await AlarmsList();
            var list = (EquipmentAlarmsViewModel)page.BindingContext;
            // The equipment is expected to have two alarms before the list is used.
            await AppFixture.Until(() => list.AlarmList.Count == 2);
            Assert.True(list.HasAlarm);

            await Task.Delay(600);
            // AlarmListView is a private field read by reflection; setting its SelectedItem stands
            // in for tapping the row.
            await AppFixture.OnMain(() => ((ListView)typeof(Pages.Equipment.AlarmsList.AlarmsListPage).GetField("AlarmListView", BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(page)).SelectedItem = list.AlarmList.First(a => a.guid == Alarm));
            var details = (EquipmentAlarmDetailsViewModel)(await AppFixture.Shown<AlarmDetailsPage>()).BindingContext;
            await AppFixture.Until(() => details.Alarm?.guid == Alarm);
        }

        // J58
        [Fact]
        public async Task TheAlarmsListIsFilteredByStatus()
        {
            var page = await AlarmsList();
            var list = (EquipmentAlarmsViewModel)page.BindingContext;
            await AppFixture.Until(() => list.AlarmList.Count == 2);

            await AppFixture.Tap(page, "OnFilterButtonPressed");
            var filters = await AppFixture.Shown<Pages.Equipment.AlarmsList.AlarmsFiltersPage>();
            // Choosing the status at index 1 is expected to leave only Alarm in the list.
            await AppFixture.OnMain(() => ((Pages.Equipment.AlarmsList.AlarmsFiltersViewModel)filters.BindingContext).AlarmStatusCollectionIndex = 1);
            await AppFixture.Tap(filters, "OnApplyButtonClicked");
            await AppFixture.Shown<Pages.Equipment.AlarmsList.AlarmsListPage>();

            await AppFixture.Until(() => list.AlarmList.Count == 1 && list.AlarmList[0].guid == Alarm);
            // The filter button's image switches to its active icon once a filter applies.
            Assert.Equal("ic_action_filter_white_active", list.FilterImage);
        }

        // J61
        [Fact]
        public async Task AnEquipmentIsMovedToAnotherLocation() => await _app.Keeping(new[] { "equipmentInstallations", "plants" }, async () =>
        {
            var movement = await Movement();
            await AppFixture.Tap(movement, "OnNext");
            // Finds the equipment's installation without a removalDate, then that installation's
            // plant, and compares the plant's location to the destination. Both collections are
            // restored by Keeping.
            await AppFixture.Until(() => Store.Find("plants", Store.Str(Store.FindBy("equipmentInstallations",
                i => Store.Str(i, "core") == Equipment && Store.Str(i, "removalDate") == null), "plant"))?["location"]?.ToString() == "10000000-0000-4000-8000-000000000002");
        });

        // J61: a move the server does not take leaves the page open, to try again.
        [Fact]
        public async Task AMoveThatFailsKeepsThePageOpen()
        {
            var movement = await Movement();
            var state = ((ViewModels.LocationMovementProcess.MovementPageViewModel)movement.BindingContext).CurrentPageState;
            // Offline stops the server for the lambda's duration, then starts it again with the
            // same Store and tokens.
            await _app.Offline(async () =>
            {
                await AppFixture.Tap(movement, "OnNext");
                await AppFixture.Until(() => state.IsLoading);
                await AppFixture.Until(() => state.IsSuccess);
                // The 1 s pause gives any navigation away time to happen before the check that the
                // movement page is still current.
                await Task.Delay(1000);
                Assert.Same(movement, Screen.CurrentPage);
            });
        }

        /// <summary>The move of the alarm's equipment to Minimarket Brera, before Next.</summary>
        private async Task<Pages.LocationMovement.LocationMovementPage> Movement()
        {
            var notice = await Notice();
            await AppFixture.Tap(AppFixture.Look(() => notice.FindByName<StackLayout>("EquipmentContainer").Children.Single()), "OnCardTapped");
            var equipment = await AppFixture.Shown<EquipmentTabbedPage>();
            Pages.Equipment.Widget.OperationsWidget.SingleOperationWidget move = null;
            // Picks the tools widget whose Option is "Movement"; the loop retries until the tab
            // has built it.
            await AppFixture.Until(() => (move = AppFixture.All(equipment).OfType<Pages.Equipment.Widget.OperationsWidget.SingleOperationWidget>()
                .FirstOrDefault(o => o.Option == "Movement")) != null);
            // Select runs on the main thread, as a user's tap would.
            await AppFixture.OnMain(move.Select);

            var step = await AppFixture.Shown<Pages.AssociationProcess.LocationStep.LocationStepPage>();
            var locations = (ViewModels.AssociationProcess.LocationStepViewModel)step.BindingContext;
            // Waits for more than one location and for the refresh to finish, so the list is
            // complete before it is checked.
            await AppFixture.Until(() => locations.LocationList.Count > 1 && !locations.IsRefreshing);
            Assert.DoesNotContain(locations.LocationList, l => l.core.guid == Location);
            await Task.Delay(600);
            await AppFixture.OnMain(() => step.FindByName<ListView>("LocationListView").SelectedItem =
                locations.LocationList.Single(l => l.core.guid == "10000000-0000-4000-8000-000000000002"));

            var movement = await AppFixture.Shown<Pages.LocationMovement.LocationMovementPage>();
            // The old and new location names show that the move runs from the equipment's current
            // location to the chosen one.
            Assert.Equal(("Bar Duomo", "Minimarket Brera"), (((ViewModels.LocationMovementProcess.MovementPageViewModel)movement.BindingContext).OldLocationName,
                ((ViewModels.LocationMovementProcess.MovementPageViewModel)movement.BindingContext).NewLocationName));
            return movement;
        }
    }
}
