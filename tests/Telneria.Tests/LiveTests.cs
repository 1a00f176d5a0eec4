/*
 * Integration tests that drive the equipment pages against a simulated BLE board and an in-process
 * server store, then check what the screens, view models, board and store end up holding. Each
 * test opens the equipment page through the shared fixture and acts through UI helpers such as
 * Tap, Choose, OnMain, Popup and Shown. Between steps it polls with Until until a view model
 * reaches the state it expects, and only then asserts. Tests that edit store collections run
 * inside _app.Keeping, given the collections they touch. Tests that change the peripheral put it
 * back in finally blocks, because every test in the collection shares the same board. Private
 * helpers chain navigation steps, so several tests start from the same screen.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Android.App;
using Bluetooth;
using Bluetooth.utils;
using Plugin.BLE;
using Plugin.BLE.Simulation;
using Rg.Plugins.Popup.Services;
using Telneria.Pages.Equipment;
using Telneria.Pages.Equipment.BigChart;
using Telneria.Pages.Equipment.Settings;
using Telneria.Pages.Equipment.Settings.Alarms;
using Telneria.Pages.Equipment.Settings.Calibration;
using Telneria.Pages.Equipment.Tabs;
using Telneria.Pages.Equipment.Widget;
using Telneria.Pages.Equipment.Widget.OperationsWidget;
using Syncfusion.SfChart.XForms;
using Telneria.Templates;
using Telneria.Templates.Chart;
using Telneria.Templates.ValbeVan;
using Telneria.Server;
using Telneria.ViewModels;
using Telneria.ViewModels.AlarmsConfiguration;
using Telneria.ViewModels.EquipmentPageVM.BigChart;
using Telneria.ViewModels.EquipmentPageVM.Calibration;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using static Telneria.Tests.AppFixture;

namespace Telneria.Tests
{
    /// <summary>Area H: the equipment over BLE, on the simulated board of its telemetry device.</summary>
    [Collection("App")]
    public class LiveTests
    {
        /// <summary>
        /// Keys in the server store for board 123456: the device record, matched on deviceGuid, and
        /// three data sources, matched on the dataSource guid in SourceAlarms.
        /// </summary>
        private const string Device123456 = "d0000000-0000-4000-8000-000000123456",
            Probe1 = "e2000000-0000-4000-8000-000000000001",
            DigitalInput1 = "e2000000-0000-4000-8000-000000000004",
            Probe2 = "e2000000-0000-4000-8000-000000000002";

        /// <summary>
        /// Supplied by xUnit through the "App" collection, so all tests in the collection share one
        /// app, server and simulated adapter.
        /// </summary>
        private readonly AppFixture _app;

        public LiveTests(AppFixture app)
        {
            _app = app;
        }

        /// <summary>
        /// The in-process server's store; tests read and edit its JSON collections directly instead
        /// of going through the app.
        /// </summary>
        private Store Store => _app.Server.Store;

        /// <summary>
        /// Single fails the test if no simulated peripheral, or more than one, carries the board
        /// id. The default id is the board behind Device123456.
        /// </summary>
        private static SimulatedPeripheral Peripheral(uint board = 123456) =>
            CrossBluetoothLE.Simulated.Peripherals.Single(p => p.Board.BoardId == board);

        /// <summary>
        /// Reaches the live view through two x:Name lookups: DataPage on the tabbed page, then
        /// LivePage inside it. A renamed element breaks every test that reads live texts.
        /// </summary>
        private static LiveData Live(EquipmentTabbedPage page) =>
            page.FindByName<EquipmentDataTab>("DataPage").FindByName<LiveData>("LivePage");

        /// <summary>The equipment's page once its live tab shows what the board read.</summary>
        private async Task<EquipmentTabbedPage> OpenLive()
        {
            // Open returns the equipment page; the live tab may still be empty at this point.
            var page = await _app.Open();
            // ShowLiveData turning true is taken as the sign that the first read from the board
            // has reached the view model.
            await Until(() => page._viewModel.EquipmentLiveViewModel.ShowLiveData);
            return page;
        }

        /// <summary>
        /// Assertions use the translated resource text, so they follow the app's current language
        /// instead of hard-coded strings.
        /// </summary>
        private string Text(string key) => Helpers.TranslationHelper.Translate(key);

        // J39
        [Fact]
        public async Task TheLiveTabShowsTheTemperaturesAndTheNetworkTheDeviceReads()
        {
            // The fixture's simulated board supplies the temperatures, signal strength and network
            // type checked here.
            var page = await OpenLive();
            var live = page._viewModel.EquipmentLiveViewModel;

            // The page turns to the live tab on the main thread once the first read has loaded.
            await Until(() => Look(() => page.FindByName<EquipmentDataTab>("DataPage").SelectedTab) == EquipmentDataTab.LiveTab);
            // Both temperatures must be loaded and the signal strength rendered before anything is
            // asserted; otherwise the asserts race the first read.
            await Until(() => live.Temperatures.All(t => t.Value != null) && Texts(Live(page)).Contains("-71 dBm"));
            // The board reads tenths of a kelvin: 2781 ± 4 is about 5 °C.
            Assert.Equal(new[] { "CABINET TEMPERATURE", "EVAPORATOR TEMPERATURE" }, live.Temperatures.Select(t => t.WidgetTitle));
            // Worked range: 2781 ± 4 tenths of a kelvin is 277.7 to 278.5 K. Minus 273 that is 4.7
            // to 5.5 °C, inside the 4.5 to 5.6 allowed.
            Assert.InRange(live.Temperatures[0].Value.Value, 4.5, 5.6);
            // The cast reaches the formatted text, which only the temperature view model carries;
            // the text must appear verbatim on the live view.
            Assert.Contains(((TemperatureRealTimeViewModel)live.Temperatures[0]).TemperatureText, Texts(Live(page)));
            // The network type the board reports is shown as text on the live view.
            Assert.Contains("4G", Texts(Live(page)));
        }

        // J39: a lost link hides the live data until the board is back in range.
        [Fact]
        public async Task ALostLinkHidesTheLiveDataUntilTheDeviceIsBackInRange()
        {
            var page = await OpenLive();
            var live = page._viewModel.EquipmentLiveViewModel;

            // Taken out of range before the link drops, so the board stays unreachable until the
            // finally block brings it back.
            Peripheral().InRange = false;
            try
            {
                // The simulated adapter drops the current connection; only then does the view
                // model see the link as lost.
                CrossBluetoothLE.Simulated.SimulatedAdapter.LoseLink(Peripheral());
                await Until(() => !live.ShowLiveData);
                // While searching, the view model's text names the equipment being looked for.
                Assert.Equal("Searching for Beer tap Duomo...", live.GenericSearchingForText);
            }
            finally
            {
                // Restored even when an assertion fails, since later tests in the collection
                // expect a reachable board.
                Peripheral().InRange = true;
            }
            // Reconnection happens only after the board is back in range; the test ends once live
            // data shows again.
            await Until(() => live.ShowLiveData);
        }

        /// <summary>Runs test with the board's door closed, then opens it again.</summary>
        private static async Task DoorClosed(Func<Task> test)
        {
            // Single assumes the board has exactly one digital input, the door switch.
            var door = Peripheral().Board.DigitalInputs.Single();
            // The switch is read as closed while this is false.
            door.Open = false;
            try
            {
                // The test runs while the door is closed; whatever it throws still reaches the
                // finally block.
                await test();
            }
            finally
            {
                // Reopened in finally, because other tests expect the board's usual open door; the
                // door test first waits for OPEN.
                door.Open = true;
            }
        }

        // J39: the door as the board's switch reads it.
        [Fact]
        public async Task TheLiveTabShowsTheDoorAsTheDeviceReadsIt()
        {
            // The live tab must first show OPEN, the board's usual state, before the door is
            // closed.
            var page = await OpenLive();
            await Until(() => Texts(Live(page)).Contains("OPEN"));
            await DoorClosed(() => Until(() => Texts(Live(page)).Contains("CLOSED")));
        }

        // J39: back from an operation of the tools tab, the live tab reads the device again.
        [Fact]
        public async Task BackFromAnOperationTheLiveTabReadsTheDeviceAgain()
        {
            // Reaches the alarm settings screen through the tools tab's operations menu.
            var settings = await AlarmConfiguration(await OpenLive());
            // The list must hold its items before the screen is closed, so the close does not race
            // its loading.
            await Until(() => Find<AlarmItem>(settings).Any());
            await DoorClosed(async () =>
            {
                // Closing the alarm settings returns to the equipment page while the door is
                // already closed.
                await Tap(settings, "OnCloseProcess");
                // Shown yields whichever equipment page is on screen, which may not be the
                // instance opened first.
                var page = await Shown<EquipmentTabbedPage>();
                // CLOSED can only come from a read made after the return, since the door was open
                // before the operation began.
                await Until(() => Texts(Live(page)).Contains("CLOSED"));
            });
        }

        /// <summary>
        /// The big chart of the cabinet's temperature (a tap on its card on the data tab) with the
        /// alarms on, on the twelve hours before noon of 12 January 2026.
        /// </summary>
        private async Task<BigChartPage> CabinetChartOfTheTwelfthMorning()
        {
            // Open gives the equipment page; the chart is reached from the cloud data, not the
            // live tab.
            var page = await _app.Open();
            var cloud = page._viewModel.EquipmentCloudViewModel;
            // The data tab shows one card per cloud temperature; two are expected, cabinet first.
            await Until(() => cloud.Temperatures.Count == 2);
            // The card is the Frame bound to the first cloud temperature that carries a gesture
            // recognizer. Single fails if the layout gives it none or several.
            var card = Find<Frame>(page.FindByName<EquipmentDataTab>("DataPage")).Single(f => f.BindingContext == cloud.Temperatures[0] && f.GestureRecognizers.Any());
            // SendTapped is called on the main thread, as a real tap would be delivered.
            await OnMain(() => ((TapGestureRecognizer)card.GestureRecognizers[0]).SendTapped(card));
            var chart = await Shown<BigChartPage>();
            var model = (BigChartViewModel)chart.BindingContext;
            // The chart must have loaded data for the default day before its controls are changed.
            await Until(() => model.IsSuccess && model.Data.Count > 0);
            Assert.Equal("Cabinet temperature", model.SelectedDiagnosticType.DiagnosticType.name);

            // The single switch on the chart turns the alarm annotations on.
            await OnMain(() => Find<GalmevexSwitch>(chart).Single().IsToggled = true);
            // Picking a day moves the window's end to 23:59:59 of that day, as the next wait
            // expects.
            await OnMain(() => Find<DatePicker>(chart).Single().Date = new DateTime(2026, 1, 12));
            // The wait also needs loading finished, so the arrow tap that follows is not lost to a
            // reload.
            await Until(() => model.CurrentDate == new DateTime(2026, 1, 12, 23, 59, 59) && !model.IsLoading);
            // One left tap moves the end back twelve hours, from 12 Jan 23:59:59 to 11:59:59. The
            // window then runs from 11 Jan 23:59:59 to 12 Jan 11:59:59.
            await Tap(chart, "OnLeftClicked");
            // Two alarm annotations in that morning window are the starting point every chart test
            // builds on.
            await Until(() => model.CurrentDate == new DateTime(2026, 1, 12, 11, 59, 59) && Alarms(chart).Count() == 2);
            return chart;
        }

        /// <summary>
        /// Only the chart's alarm backgrounds count here; other annotation types on the chart are
        /// ignored.
        /// </summary>
        private static IEnumerable<AlarmAnnotationBackground> Alarms(BigChartPage chart) =>
            chart.FindByName<GalmevexChart>("Chart").ChartAnnotations.OfType<AlarmAnnotationBackground>();

        // J40 (the temperature alarm closed at 11:20)
        [Fact]
        public async Task TheBigChartOfATemperatureShowsTheAlarmsOfTheHoursChosen() => await _app.Keeping(new[] { Store.Alarms }, async () =>
        {
            // The closure is set before the chart is opened, so the alarm the chart loads already
            // carries 11:20 local time.
            Store.Update(Store.Alarms, "aa000000-0000-4000-8000-000000000001", a => a["closureDate"] = "2026-01-12T11:20:00+01:00");
            var chart = await CabinetChartOfTheTwelfthMorning();
            // Annotations come in this order, the door's alarm before the temperature one.
            Assert.Equal(new[] { "Switch open for a long time", "Temperature out of range" }, Alarms(chart).Select(a => a.Text));

            // A tap on an alarm shows it.
            var alarm = Alarms(chart).Last();
            // Invokes the page's non-public annotation handler through reflection, with the event
            // args the chart would raise. The ! assumes the method exists; a renamed handler makes
            // Invoke throw.
            await OnMain(() => typeof(BigChartPage).GetMethod("Chart_OnAnnotationClicked", BindingFlags.Instance | BindingFlags.NonPublic)!
                .Invoke(chart, new object[] { null, new ChartAnnotationClickedEventArgs(alarm) }));
            var popup = await Popup<AlarmInformationsPopup>();
            // The popup holds the same alarm object as the annotation, not a copy.
            Assert.Same(alarm.Alarm, popup.Alarm);
            Assert.Contains("11:20", alarm.Alarm.FormattedClosureDate);
            // Superset lets the popup show other texts as well; both closure lines must be among
            // them.
            Assert.Superset(new HashSet<string> { "This alarm is closed", "Closed on " + alarm.Alarm.FormattedClosureDate }, Texts(popup).ToHashSet());
        });

        // J40: the arrows move the window by its width, across midnight too.
        [Fact]
        public async Task TheBigChartsArrowsMoveItsWindowByTwelveHours()
        {
            // The chart starts on the window ending 12 Jan 11:59:59.
            var chart = await CabinetChartOfTheTwelfthMorning();
            var model = (BigChartViewModel)chart.BindingContext;

            // Left moves back one window width.
            await Tap(chart, "OnLeftClicked");
            await Until(() => !model.IsLoading);
            // Traced: from an end of 12 Jan 11:59:59, a left tap gives an end of 11 Jan 23:59:59.
            // The start lies twelve hours before that, at 11 Jan 11:59:59, so the move crosses
            // midnight.
            Assert.Equal((new DateTime(2026, 1, 11, 11, 59, 59), new DateTime(2026, 1, 11, 23, 59, 59)), (model.WindowStart, model.CurrentDate));
            await Tap(chart, "OnRightClicked");
            await Until(() => !model.IsLoading);
            // Right moves forward the same twelve hours, back to where the test started.
            Assert.Equal(new DateTime(2026, 1, 12, 11, 59, 59), model.CurrentDate);
        }

        // J40: the filter keeps the alarm types chosen as the window moves; none chosen draws every type.
        [Fact]
        public async Task TheBigChartDrawsOnlyTheAlarmTypesChosen() => await _app.Keeping(new[] { Store.Alarms }, async () =>
        {
            // The door was left open the evening before too.
            var evening = Store.Find(Store.Alarms, "aa000000-0000-4000-8000-000000000002").DeepClone().AsObject();
            // A clone of the door alarm under a new guid, so the original one in the morning
            // window is left alone.
            evening["guid"] = "aa000000-0000-4000-8000-000000000009";
            // 20:00 on the 11th falls inside the window from 11:59:59 to 23:59:59 of that day, the
            // one the left arrow reaches later.
            evening["firstSignalDate"] = "2026-01-11T20:00:00+01:00";
            evening["lastSignalDate"] = "2026-01-11T20:00:00+01:00";
            // The predicate matches no stored alarm; the clone goes in beside the existing ones.
            Store.Replace(Store.Alarms, _ => false, evening);
            var chart = await CabinetChartOfTheTwelfthMorning();
            var model = (BigChartViewModel)chart.BindingContext;

            // Each call taps the chart's filter icon and waits for the filter popup, so every
            // check reads the popup as it is reopened.
            async Task<AlarmTypesFilterPopUp> Filter()
            {
                await Tap(chart, "OnFilterTapped");
                return await Popup<AlarmTypesFilterPopUp>();
            }
            var filter = await Filter();
            // By default every alarm type is ticked.
            Assert.All(filter.AlarmTypesFilters, f => Assert.True(f.Checked));
            // Unticking is done on the main thread, where the popup's bound controls live.
            await OnMain(() => filter.AlarmTypesFilters.Single(f => f.Alarm.type.name == "Temperature out of range").Checked = false);
            await Tap(filter, "OnApply");
            // After apply, only the door's alarm is drawn in the morning window.
            await Until(() => Alarms(chart).Select(a => a.Text).SequenceEqual(new[] { "Switch open for a long time" }));
            // A partial selection switches the filter icon to its selected variant.
            Assert.Equal("ic_filter_selected", model.AlarmTypesFiltersIconSource);

            // The evening before, the door's type is still the one chosen.
            await Tap(chart, "OnLeftClicked");
            // In the evening window only the cloned door alarm exists, so one annotation means the
            // filter still lets the door's type through.
            await Until(() => model.CurrentDate == new DateTime(2026, 1, 11, 23, 59, 59) && Alarms(chart).Count() == 1);
            filter = await Filter();
            // The door's type is still ticked after the window moved.
            Assert.True(Look(() => filter.AlarmTypesFilters.Single(f => f.Alarm.type.name == "Switch open for a long time").Checked));
            // Closed without applying, so the selection stays as it was.
            await Tap(filter, "OnCloseTapped");

            // With none chosen, every type is drawn and ticked again.
            await Tap(chart, "OnRightClicked");
            // Back in the morning window the temperature alarm stays hidden: one annotation, not
            // two.
            await Until(() => model.CurrentDate == new DateTime(2026, 1, 12, 11, 59, 59) && Alarms(chart).Count() == 1);
            filter = await Filter();
            // The door's type is the only one ticked; unticking it leaves none chosen.
            await OnMain(() => filter.AlarmTypesFilters.Single(f => f.Checked).Checked = false);
            await Tap(filter, "OnApply");
            // With none chosen both alarm types are drawn again.
            await Until(() => Alarms(chart).Count() == 2);
            // The icon goes back to the plain one.
            Assert.Equal("ic_filter", model.AlarmTypesFiltersIconSource);
            // Reopening the filter shows every type ticked again.
            Assert.All((await Filter()).AlarmTypesFilters, f => Assert.True(f.Checked));
        });

        /// <summary>The alarms of a data source of board 123456, as the server keeps them.</summary>
        private JsonNode SourceAlarms(string source) =>
            Store.FindBy(Store.Configurations, c => Store.Str(c, "deviceGuid") == Device123456)["dataConfiguration"]!.AsArray()
                .Single(d => Store.Str(d!["dataSource"] as JsonObject, "guid") == source)!["alarms"]!;

        /// <summary>
        /// Picks the params entry with the given meaning, then the named field. Single fails if the
        /// meaning is missing or repeated.
        /// </summary>
        private JsonNode ParameterField(string source, string meaning, string field) =>
            SourceAlarms(source)["params"]!.AsArray().Single(p => Store.Str(p as JsonObject, "meaning") == meaning)![field];

        /// <summary>
        /// The parameter's value read as a double, for the thresholds and calibration values the
        /// server holds.
        /// </summary>
        private double Parameter(string source, string meaning) => (double)ParameterField(source, meaning, "value");

        /// <summary>
        /// Board properties are raw bytes read as a big-endian signed 16-bit value; for example the
        /// bytes 0x0A 0xF0 give 2800.
        /// </summary>
        private static short Property(ushort id) => BinaryPrimitives.ReadInt16BigEndian(Peripheral().Board.Property(id));

        /// <summary>The operations menu's alarm configuration.</summary>
        private static async Task<AlarmSettings> AlarmConfiguration(EquipmentTabbedPage page)
        {
            // Waits for the operations widget on the tools tab before choosing from its menu.
            await Widget<EquipmentOperationsWidget>(page.FindByName<EquipmentToolsTab>("ToolsPage"));
            // Chosen by the menu item's visible label.
            await Choose(page, "Alarm configuration");
            return await Shown<AlarmSettings>();
        }

        /// <summary>The editor of the cabinet probe's thresholds.</summary>
        private static async Task<(AlarmParameters, TemperatureProveAlarmParametersSettingsViewModel)> Cabinet(AlarmSettings settings)
        {
            // Items must be listed before one can be picked by its text.
            await Until(() => Find<AlarmItem>(settings).Any());
            // The cabinet probe's item is found by its label, then its edit handler is tapped.
            await Tap(Find<AlarmItem>(settings).First(i => Texts(i).Contains("Probe 1: Cabinet temperature")), "Edit_Clicked");
            var editor = await Shown<AlarmParameters>();
            // The editor's binding context is the temperature probe view model, used to set and
            // read the thresholds.
            return (editor, (TemperatureProveAlarmParametersSettingsViewModel)editor.BindingContext);
        }

        /// <summary>
        /// Sets both limits in one main-thread call, then taps next, which saves.
        /// </summary>
        private static async Task Save(AlarmParameters editor, TemperatureProveAlarmParametersSettingsViewModel probe, double min, double max)
        {
            await OnMain(() => { probe.MinTemp = min; probe.MaxTemp = max; });
            await Tap(editor, "OnNextButtonClicked");
        }

        // J50
        [Fact]
        public async Task TemperatureThresholdsAreWrittenToTheDeviceAndSaved() => await _app.Keeping(new[] { Store.Configurations }, async () =>
        {
            // The live tab must be up before the board is written directly.
            var page = await OpenLive();
            // The board is written and read once the firmware checks on its link are over.
            await Quiet();
            // Set on the device itself: 6.5 °C, where the server has 6.
            await BleManager.Instance.ConnectedDevice.SetProperties(new Dictionary<int, KeyValuePair<StreamUtils.DataType, object>>
            {
                [301] = new KeyValuePair<StreamUtils.DataType, object>(StreamUtils.DataType.UINT16, 2795)
            });
            // 2795 written to property 301 is (6.5 + 273) × 10, so the board's upper limit now
            // reads 6.5 °C.
            var (editor, probe) = await Cabinet(await AlarmConfiguration(page));
            // The editor must show 6.5 °C rather than the server's 6, so its values are read from
            // the board when it opens.
            await Until(() => probe.MaxTemp == 6.5 && !probe.IsLoading);

            await Save(editor, probe, 1, 7);
            // Both limits reach the server. The board then holds 2740 for 1 °C and 2800 for 7 °C,
            // at properties 300 and 301.
            await Until(() => Parameter(Probe1, "HIGH_TEMP_LIMIT") == 7 && Parameter(Probe1, "LOW_TEMP_LIMIT") == 1);
            // On the board in tenths of a kelvin: (7 + 273) * 10.
            Assert.Equal(new short[] { 2740, 2800 }, new[] { Property(300), Property(301) });
            // updatingFrom stays null here; in the out-of-reach case below the same field is set.
            Assert.Null(ParameterField(Probe1, "HIGH_TEMP_LIMIT", "updatingFrom"));
            // A successful save returns to the alarm settings list.
            await Shown<AlarmSettings>();
        });

        // J50: the door's alarm, on in the board's configuration, is shown on and saved once.
        [Fact]
        public async Task TheDoorsActiveAlarmIsShownOnAndSavedOnce() => await _app.Keeping(new[] { Store.Configurations }, async () =>
        {
            // Reaches the alarm settings list on the live equipment page.
            var settings = await AlarmConfiguration(await OpenLive());
            await Until(() => Find<AlarmItem>(settings).Any());
            // The door's item is found by the start of its label.
            await Tap(Find<AlarmItem>(settings).First(i => Texts(i).Any(t => t.StartsWith("Digital input 1"))), "Edit_Clicked");
            var editor = await Shown<AlarmParameters>();
            // The editor's binding context for a switch input is the switch alarm view model.
            var door = (SwitchAlarmParametersSettingsViewModel)editor.BindingContext;
            // The switch state must be loaded before it is asserted.
            await Until(() => !door.IsLoading);
            // The editor's single Switch shows the door's alarm on.
            Assert.True(Look(() => Find<Switch>(editor).Single().IsToggled));

            // Saving without changes must still store the alarm exactly once.
            await Tap(editor, "OnNextButtonClicked");
            await Shown<AlarmSettings>();
            // Exactly one active alarm, code 205: a second 205 from the save would break the
            // sequence.
            Assert.Equal(new[] { "205" }, SourceAlarms(DigitalInput1)["active"]!.AsArray().Select(a => Store.Str(a as JsonObject, "bleCode")));
        });

        // J50: a threshold beyond what the device model allows is refused with its range.
        [Fact]
        public async Task AThresholdOutOfItsRangeIsRefused() => await _app.Keeping(new[] { Store.Configurations }, async () =>
        {
            // Opens the cabinet probe's thresholds editor.
            var (editor, probe) = await Cabinet(await AlarmConfiguration(await OpenLive()));
            // The editor must finish loading, or the values set next could be overwritten.
            await Until(() => !probe.IsLoading);

            // 70 °C lies beyond the model's upper bound of 60.
            await Save(editor, probe, 1, 70);
            await Until(() => probe.IsError);
            // The message gives the allowed range in the model's own units.
            Assert.Equal("PRODUCT MAX must be between -40 CELSIUS and 60 CELSIUS", probe.Error);
            // The server keeps its 6 °C; nothing was saved.
            Assert.Equal(6, Parameter(Probe1, "HIGH_TEMP_LIMIT"));
            // The editor stays in front, so the user can correct the value.
            Assert.Same(editor, Screen.CurrentPage);
        });

        // J50: with the device out of reach the thresholds go to the cloud, for the device to take later.
        [Fact]
        public async Task OutOfReachTheThresholdsAreSavedOnTheCloudOnly() => await _app.Keeping(new[] { Store.Configurations }, async () =>
        {
            var page = await OpenLive();
            // The board's upper limit before the save, to show later that the save never reached
            // it.
            var onTheBoard = Property(301);
            // Out of range first, so the dropped link cannot be restored on its own.
            Peripheral().InRange = false;
            try
            {
                // The link drops and stays down while the alarm settings open.
                CrossBluetoothLE.Simulated.SimulatedAdapter.LoseLink(Peripheral());
                // Opening the settings starts the connection attempt that ends in the dialog.
                var settings = await AlarmConfiguration(page);
                // Its fifteen seconds of trying to connect pass quickly.
                AndroidHost.TimerSpeed = 10;
                // At timer speed 10 the fifteen seconds take about one and a half.
                var dialog = await Popup<FancyAlertDialog>();
                // Reset right away so the rest runs in real time; finally resets it again on
                // failure.
                AndroidHost.TimerSpeed = 1;
                // The dialog's title is the translated connection-failed text.
                Assert.Equal(Text("device_connection_not_established"), dialog.Title);
                // Taps the dialog's left button so the editor can be reached without a connection.
                await OnMain(() => dialog.OnLeftButtonTapped(null, EventArgs.Empty));

                var (editor, probe) = await Cabinet(settings);
                await Save(editor, probe, 1, 7);
                // Only the server gets the new upper limit.
                await Until(() => Parameter(Probe1, "HIGH_TEMP_LIMIT") == 7);
                // Unlike the connected save, updatingFrom is set on the stored parameter.
                Assert.NotNull(ParameterField(Probe1, "HIGH_TEMP_LIMIT", "updatingFrom"));
                // The board's property is unchanged.
                Assert.Equal(onTheBoard, Property(301));
            }
            finally
            {
                // Both restored even if an assertion failed, since the peripheral and timer are
                // shared.
                AndroidHost.TimerSpeed = 1;
                Peripheral().InRange = true;
            }
        });

        /// <summary>A firmware of the board's type, newer than what it runs; signature: its own "_signature".</summary>
        private JsonObject NewerFirmware(string signature = null)
        {
            // Starts from a copy of the stored firmware so the board type and other fields match
            // it.
            var firmware = Store.Copy(Store.Find(Store.Firmwares, "f0000000-0000-4000-8000-000000000001"));
            // A new guid, so the copy is stored beside the original rather than over it.
            firmware["guid"] = "f0000000-0000-4000-8000-0000000000ff";
            // One build above what the board runs, so it counts as newer: a board on build 40 is
            // offered 41.
            firmware["build"] = Peripheral().Board.FirmwareBuild + 1;
            // The version string follows the build, e.g. "1.2.41".
            firmware["version"] = "1.2." + firmware["build"];
            // Null unless the caller passes a signature, as the bad-signature test does.
            firmware["_signature"] = signature;
            // Add's result is returned so tests can read the stored firmware's build and key.
            return Store.Add(Store.Firmwares, firmware);
        }

        // J52
        [Fact]
        public async Task TheUpdateOfferedForAFailedFirmwareInstallsANewerOne() =>
            await _app.Keeping(new[] { Store.Firmwares, Store.Devices }, async () =>
            {
                // The last installation failed: the update is offered instead of being run on connection.
                Store.Update(Store.Devices, Device123456, d => d["cfStatus"] = "KO");
                // The failed status is set before the page opens, so the update is offered instead
                // of run.
                var page = await OpenLive();
                var live = page._viewModel.EquipmentLiveViewModel;
                // The update widget appears, with its translated description on the live view.
                await Until(() => live.IsFirmwareUpdateWidgetVisible);
                Assert.Contains(Text("firmware_update_widget_description"), Texts(Live(page)));

                // The newer firmware is stored only after the page is open.
                var firmware = NewerFirmware();
                // Tapped when no exchange holds the board: it runs one at a time, and refuses a second as busy.
                await Quiet();
                // The widget's single Button is clicked on the main thread.
                await OnMain(() => Find<Button>(Find<FirmwareUpdateWidget>(Live(page)).Single()).Single().SendClicked());
                // The update dialog must appear before progress texts are awaited.
                await Popup<FirmwareUpdateDialog>();
                // The ?. lets the wait pass over a null text before the install step starts.
                await Until(() => live.FirmwareUploadText?.StartsWith(Text("fragment_firmware_update_process_description_install_text")) == true);
                // The phone's clock runs fast through the reboot's countdown (four minutes for an SC4).
                AndroidHost.TimerSpeed = 100;
                try
                {
                    // At timer speed 100, the four-minute countdown takes about 2.4 seconds.
                    await Until(() => live.FirmwareUploadText == Text("fragment_firmware_update_success_title_text"));
                }
                finally
                {
                    // Reset in finally so a timeout does not leave the clock fast for later tests.
                    AndroidHost.TimerSpeed = 1;
                }
                // The board now runs the new build.
                Assert.Equal((int)firmware["build"], Peripheral().Board.FirmwareBuild);
                var device = Store.Find(Store.Devices, Device123456);
                // The device record points at the new firmware's key, and the status is back to
                // OK.
                Assert.Equal(new[] { Store.Key(firmware), "OK" }, new[] { Store.Str(device, "firmware"), Store.Str(device, "cfStatus") });
                // The dialog is gone and the widget hidden; no update is offered any more.
                await Until(() => !PopupNavigation.Instance.PopupStack.Any() && !live.IsFirmwareUpdateWidgetVisible);
            });

        // J52: a firmware the board does not trust is refused; after the retries the update is offered again.
        [Fact]
        public async Task AFirmwareWithABadSignatureIsRefusedAndTheUpdateOfferedAgain() =>
            await _app.Keeping(new[] { Store.Firmwares, Store.Devices }, async () =>
            {
                // The build before, to show the board never took the new one.
                var build = Peripheral().Board.FirmwareBuild;
                // The newer firmware carries a signature the board refuses, per the test's name.
                NewerFirmware("SHA256 " + Convert.ToBase64String(new byte[64]));
                // The device's status is left as stored, so here the update starts on connection.
                var page = await _app.Open();
                var live = page._viewModel.EquipmentLiveViewModel;

                // The widget shows while the update is attempted and retried.
                await Until(() => live.IsFirmwareUpdateWidgetVisible);
                // After the retries the widget shows the wait-for-connection text.
                Assert.Equal(Text("fragment_firmware_update_process_description_wait_connection_text"), live.FirmwareUploadText);
                // The board still runs its old build.
                Assert.Equal(build, Peripheral().Board.FirmwareBuild);
                // The device record still names the original firmware.
                Assert.Equal("f0000000-0000-4000-8000-000000000001", Store.Str(Store.Find(Store.Devices, Device123456), "firmware"));
                // Once the dialog closes, live data returns.
                await Until(() => !PopupNavigation.Instance.PopupStack.Any() && live.ShowLiveData);
                // The widget offers the update again.
                Assert.Contains(Text("firmware_update_widget_description"), Texts(Live(page)));
            });

        /// <summary>
        /// Counts every stored log of the device; the tests compare this count before and after a
        /// send.
        /// </summary>
        private int Logs() => Store.Where(Store.DeviceLogs, l => Store.Str(l, "deviceGuid") == Device123456).Count;

        /// <summary>
        /// The live tab of an equipment whose device's log was sent within the hour (at the first
        /// connection, if not before): it offers to send the log again.
        /// </summary>
        private async Task<EquipmentTabbedPage> LogSentWithinTheHour()
        {
            // The first opening lets the log go out at connection if it had not been sent before.
            await OpenLive();
            // The second opening then finds a log sent within the hour.
            var page = await OpenLive();
            // In that case the live tab shows the widget offering to send the log again.
            await Until(() => page._viewModel.EquipmentLiveViewModel.IsForceLogUpdateWidgetVisible);
            return page;
        }

        // J53
        [Fact]
        public async Task TheDevicesLogIsDownloadedAndPostedAgainOnRequest() => await _app.Keeping(new[] { Store.DeviceLogs }, async () =>
        {
            // Starts from a log already sent within the hour.
            var page = await LogSentWithinTheHour();
            var live = page._viewModel.EquipmentLiveViewModel;
            var sent = Logs();

            // Taps the widget's update handler, which downloads the log from the board and posts
            // it.
            await Tap(Find<LogDownloadForceWidget>(Live(page)).Single(), "OnUpdateCommand");
            // One more stored log, the widget hidden, and loading over: all three mark the end of
            // the send.
            await Until(() => Logs() == sent + 1 && !live.IsForceLogUpdateWidgetVisible && !live.IsIsForceLogUpdateLoading);
            // The newest stored log of the device is the one just posted.
            var log = Store.Where(Store.DeviceLogs, l => Store.Str(l, "deviceGuid") == Device123456).Last();
            // The posted _data, base64 decoded, equals the board's log bytes.
            Assert.Equal(Peripheral().Board.Log, Convert.FromBase64String(Store.Str(log, "_data")));
            // The signature is stored with its algorithm prefix.
            Assert.StartsWith("SECP256R1_SHA256 ", Store.Str(log, "signature"));
        });

        // J53: a log whose hash does not match is not posted; the widget stays to try again.
        [Fact]
        public async Task ALogWithAWrongHashIsNotPosted() => await _app.Keeping(new[] { Store.DeviceLogs }, async () =>
        {
            // Starts from a log already sent within the hour.
            var page = await LogSentWithinTheHour();
            var live = page._viewModel.EquipmentLiveViewModel;
            var sent = Logs();

            // The board returns a wrong hash from now on; the finally block puts it back.
            Peripheral().Board.CorruptLogHash = true;
            try
            {
                // The same forced send as in the test above.
                await Tap(Find<LogDownloadForceWidget>(Live(page)).Single(), "OnUpdateCommand");
                // Waiting for loading to start, then end, means the attempt is over before
                // asserting. A wait on the end alone could pass before it began.
                await Until(() => live.IsIsForceLogUpdateLoading);
                await Until(() => !live.IsIsForceLogUpdateLoading);
            }
            finally
            {
                // Restored so later tests get a matching hash.
                Peripheral().Board.CorruptLogHash = false;
            }
            // The widget stays, offering another try.
            Assert.True(live.IsForceLogUpdateWidgetVisible);
            // No log was posted.
            Assert.Equal(sent, Logs());
        });

        // J60
        [Fact]
        public async Task TheAlarmsTheDeviceRaisesAreListedNewestFirst()
        {
            // The board raises two alarms in this setup.
            var page = await OpenLive();
            var live = page._viewModel.EquipmentLiveViewModel;

            // The ?. covers the time before the alarms view model exists.
            await Until(() => live.AlarmsLiveViewModel?.HasAlarm == true);
            var texts = Texts(Find<AlarmsLiveWidget>(Live(page)).Single());
            // The status label counts both alarms.
            Assert.Equal("2", live.AlarmsLiveViewModel.StatusLabel);
            // The door's alarm, the newer one, is listed first.
            Assert.True(texts.IndexOf("Door status open for a long time") < texts.IndexOf("Cabinet temperature out of range"));
        }

        // J60: an alarm the equipment's configuration does not watch is not listed.
        [Fact]
        public async Task AnAlarmTheConfigurationDoesNotWatchIsNotListed() => await _app.Keeping(new[] { Store.Configurations }, async () =>
        {
            // The door's alarm (205) is switched off on the server.
            var configuration = Store.FindBy(Store.Configurations, c => Store.Str(c, "deviceGuid") == Device123456);
            // Removes alarm 205 from every entry's active list. ToList copies the matches first,
            // so no list is changed while being enumerated.
            foreach (var entry in configuration["dataConfiguration"]!.AsArray())
                entry!["alarms"]!["active"]!.AsArray().Where(a => (string)a!["bleCode"] == "205").ToList().ForEach(a => entry["alarms"]!["active"]!.AsArray().Remove(a));
            // The edited configuration is stored back for the device.
            Store.Replace(Store.Configurations, c => Store.Str(c, "deviceGuid") == Device123456, configuration);

            // The page is opened after the change, so the app loads the reduced configuration.
            var page = await OpenLive();
            var live = page._viewModel.EquipmentLiveViewModel;
            await Until(() => live.AlarmsLiveViewModel?.HasAlarm == true);
            // The list still holds both alarms the board raised.
            Assert.Equal(2, live.AlarmsLiveViewModel.BleAlarmList.Count);
            // The label counts one.
            Assert.Equal("1", live.AlarmsLiveViewModel.StatusLabel);
            // Only the watched alarm is shown.
            Assert.DoesNotContain("Door status open for a long time", Texts(Find<AlarmsLiveWidget>(Live(page)).Single()));
        });

        /// <summary>The calibration the operations menu starts, once it has read the probes.</summary>
        private static async Task<CalibrationConfigurationPage> Calibration(EquipmentTabbedPage page)
        {
            // Waits for the operations widget before choosing from its menu.
            await Widget<EquipmentOperationsWidget>(page.FindByName<EquipmentToolsTab>("ToolsPage"));
            await Choose(page, "Probes calibration");
            var introduction = await Shown<CalibrationIntroductionPage>();
            // The introduction shows exactly these three texts, in order.
            Assert.Equal(new[] { "Probes calibration",
                "For each probe, set the offset that brings the temperature it measures to the one of a reference thermometer.",
                "The offsets you save are written to the device and change every temperature it reads." }, Texts(introduction));
            // Start leads to the calibration screen.
            await Tap(introduction, "OnStartTapped");
            var calibration = await Shown<CalibrationConfigurationPage>();
            // The probes are read before the calibration is returned.
            await Until(() => ((CalibrationConfigurationViewModel)calibration.BindingContext).IsSuccess);
            return calibration;
        }

        /// <summary>
        /// Sets the offset box in the row of the given probe, 0 or 1, of the screen's single
        /// ListView, on the main thread.
        /// </summary>
        private static Task TypeOffset(CalibrationConfigurationPage calibration, int probe, double offset) => OnMain(() =>
            ((ProbesCalibrationListItem)Find<ListView>(calibration).Single().TemplatedItems[probe]).FindByName<CustomSfNumericTextBox>("OffsetTextBox").Value = offset);

        // J67
        [Fact]
        public async Task AProbesOffsetIsWrittenToTheDeviceAndSaved() => await _app.Keeping(new[] { Store.Configurations }, async () =>
        {
            // The live tab must be up before calibration starts.
            var page = await OpenLive();
            var calibration = await Calibration(page);
            var probes = ((CalibrationConfigurationViewModel)calibration.BindingContext).CalibrationInfos;
            // One row per probe, in order.
            Assert.Equal(new[] { "Probe 1", "Probe 2" }, probes.Select(p => p.InputName));
            // The same range as the live tab, since both read the same board.
            Assert.InRange(probes[0].Temperature, 4.5, 5.6);

            // 1.5 °C on probe 1.
            await TypeOffset(calibration, 0, 1.5);
            // The shown text is the reading plus the offset: a reading of 5 gives "6.5 °C".
            Assert.Equal($"{probes[0].Temperature + 1.5} °C", probes[0].TemperatureWithOffsetWithUm);
            // End saves the offsets.
            await Tap(calibration, "OnEndTapped");
            // 15 is 1.5 °C in tenths of a degree.
            await Until(() => Parameter(Probe1, "CALIBRATION_VALUE") == 15);
            // Tenths of a degree, on each probe's own property.
            Assert.Equal(new short[] { 15, 0 }, new[] { Property(302), Property(312) });
            // Probe 2's offset stays 0 on the server too.
            Assert.Equal(0, Parameter(Probe2, "CALIBRATION_VALUE"));
            // After saving, the equipment page is back in front.
            await BackOnThePage(page);
        });

        // J67: an offset beyond the model's limits cannot be saved.
        [Fact]
        public async Task AnOffsetBeyondItsLimitsCannotBeSaved()
        {
            // The live tab must be up before calibration starts.
            var page = await OpenLive();
            var calibration = await Calibration(page);
            var model = (CalibrationConfigurationViewModel)calibration.BindingContext;

            // 12 °C on probe 2 exceeds the model's limit.
            await TypeOffset(calibration, 1, 12);
            // One invalid offset makes the whole screen invalid.
            Assert.False(model.AllValid);
            // Only probe 2's row is marked invalid.
            Assert.False(model.CalibrationInfos[1].ValidOffset);
            // Done gives way to its inactive twin.
            Assert.Equal(new[] { false, true }, Find<Button>(calibration).Where(b => b.Text == Text("keyboard_done_label")).Select(b => b.IsVisible));
            // A valid offset on the other probe leaves the invalid one standing.
            await TypeOffset(calibration, 0, 1.5);
            // The invalid row still blocks saving.
            Assert.False(model.AllValid);

            // Closing with unsaved offsets asks for confirmation.
            await Tap(calibration, "OnCloseTapped");
            // The confirmation is a FancyAlertDialog.
            var sure = await Popup<FancyAlertDialog>();
            // Its left button leaves without saving.
            await OnMain(() => sure.OnLeftButtonTapped(null, EventArgs.Empty));
            // The equipment page is back in front.
            await BackOnThePage(page);
        }
    }
}
