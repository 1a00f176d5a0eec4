/*
 * Drives the equipment page end to end through the shared app fixture and the store of its
 * in-process server. Each test opens the page and finds tabs and widgets by name or type. It acts
 * on them on the main thread, then polls with Until until the store or the screen shows the
 * result. Tests that write data run their body inside the fixture's Keeping call, which is given
 * the store collections they touch. Small helpers read a value out of a stored section, look a
 * section up by equipment and section key, and fire tap gestures. Fixed delays are used only where
 * a change must not happen or where taps need spacing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Bluetooth;
using Rg.Plugins.Popup.Services;
using SkiaSharp;
using Syncfusion.XForms.TabView;
using Telneria.Pages.AssociationProcess.ProductsConfigurationStep;
using Telneria.Pages.DeviceTests;
using Telneria.Pages.DeviceTests.Details;
using Telneria.Pages.Discovery;
using Telneria.Pages.Equipment;
using Telneria.Pages.Equipment.Settings.Haccp;
using Telneria.Pages.Equipment.Tabs;
using Telneria.Pages.Equipment.Widget;
using Telneria.Pages.Equipment.Widget.EquipmentPhoto;
using Telneria.Pages.Equipment.Widget.EquipmentSettingsSection;
using Telneria.Pages.Equipment.Widget.EquipmentSettingsSection.DefaultLayouts;
using Telneria.Pages.Equipment.Widget.OperationsWidget;
using Telneria.Pages.InputConfiguration;
using Telneria.Server;
using Telneria.Templates;
using Telneria.Templates.ValbeVan;
using Telneria.ViewModels;
using Telneria.ViewModels.EquipmentPageVM.DeviceTests;
using Telneria.ViewModels.EquipmentPageVM.Tabs;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using static Telneria.Tests.AppFixture;

namespace Telneria.Tests
{
    /// <summary>Area G: the equipment page from the cloud, its tabs, widgets and tools.</summary>
    [Collection("App")]
    public class EquipmentTests
    {
        /// <summary>
        /// Store keys that the tests look up or compare against: two pieces of equipment, a device
        /// installation, a device test, and the set-point and alarm settings sections of the
        /// equipment.
        /// </summary>
        private const string BeerTap = "40000000-0000-4000-8000-000000000001",
            FreezerCentrale = "40000000-0000-4000-8000-000000000003",
            Installation123456 = "90000000-0000-4000-8000-000000000001",
            InstallationTest123456 = "eb000000-0000-4000-8000-000000000001",
            SetPointSection = "575e20a1-bb54-4915-ae34-5e2a0b5df0e2",
            AlarmSection = "80ee55d5-dc79-4cf6-ae4d-95fd9003d815";

        private readonly AppFixture _app;

        public EquipmentTests(AppFixture app)
        {
            _app = app;
        }

        private Store Store => _app.Server.Store;

        /// <summary>
        /// Thin wrapper so test bodies can poll a condition without naming the fixture class.
        /// </summary>
        private static Task Until(Func<bool> condition) => AppFixture.Until(condition);

        /// <summary>
        /// Every touch of a view or view model goes through this so it runs on the UI thread.
        /// </summary>
        private static Task Run(Action action) => AppFixture.OnMain(action);

        /// <summary>
        /// Looks up a named element inside the tabbed page, such as a tab or a tab header, and
        /// casts it to T.
        /// </summary>
        private static T Tab<T>(EquipmentTabbedPage page, string name) where T : Element => page.FindByName<T>(name);

        /// <summary>
        /// Two shapes of section item are read: a single Data.Value node, or a Data.Values
        /// dictionary whose entry "0" holds it. The ?? picks whichever is present, and that node's
        /// own "Value" string is returned. A section with neither shape throws on the null-forgiven
        /// index.
        /// </summary>
        private static string Value(JsonObject section, int item = 0) =>
            (string)(section["Content"]![item]!["Data"]!["Value"] ?? section["Content"]![item]!["Data"]!["Values"]!["0"]!["Value"])!["Value"];

        /// <summary>
        /// Re-queries the store on each call, so a polling condition sees the latest saved section
        /// rather than a snapshot.
        /// </summary>
        private JsonObject Section(string equipment, string section) =>
            Store.FindBy(Store.Sections, s => Store.Str(s, "equipmentGuid") == equipment && Store.Str(s, "sectionGuid") == section);

        // J36
        [Fact]
        public async Task AnEquipmentOpensOnItsDataTabWithItsFourTabs()
        {
            // Open with no argument lands on the beer tap, as the name and device code asserted
            // below show.
            var page = await _app.Open();

            Assert.Equal("Beer tap Duomo", page._viewModel.Equipment.core.name);
            Assert.Equal(4, Tab<SfTabView>(page, "EquipmentTabs").Items.Count);
            // Index 1 is the second of the four tabs, so the page opens on the data tab rather
            // than the first one.
            Assert.Equal(1, Tab<SfTabView>(page, "EquipmentTabs").SelectedIndex);
            Assert.True(page._viewModel.IsSuccess);
            Assert.Equal("SC4-123456", page._viewModel.TelemetryDevice.Core.code);
            // The info tab fills in later than the view model, so its text is polled rather than
            // asserted at once.
            await Until(() => Texts(Tab<EquipmentInfoTab>(page, "InfoPage")).Contains("Beer tap Duomo"));
            // The recipes' logos are the server's.
            Assert.Empty(Unshipped(page).Except(Store.All(Store.Recipes).Select(r => Store.Str(r, "logo"))));
        }

        /// <summary>
        /// Waits until the editable name label shows the expected text and returns it, so callers
        /// can edit it or just check the reload.
        /// </summary>
        private static async Task<EditableLabel> NameOnTheInfoTab(EquipmentTabbedPage page, string shown)
        {
            var name = Tab<EquipmentInfoTab>(page, "InfoPage").FindByName<EditableLabel>("EquipmentNameLabel");
            await Until(() => name.Value == shown);
            return name;
        }

        // J37
        [Fact]
        public async Task ANameEditedInTheInfoTabIsSavedAndShownAfterReopening() => await _app.Keeping(new[] { Store.Equipment }, async () =>
        {
            var page = await _app.Open();
            var name = await NameOnTheInfoTab(page, "Beer tap Duomo");
            // The info tab's view model is kept to know when the reload that follows a save has
            // finished.
            var info = (EquipmentInfoTabViewModel)Tab<EquipmentInfoTab>(page, "InfoPage").BindingContext;

            await Run(() => name.Edit("Beer tap Cathedral"));
            // The store is checked first, which proves the edit was saved and is not just shown
            // locally.
            await Until(() => Store.Str(Store.Find(Store.Equipment, BeerTap), "name") == "Beer tap Cathedral");
            // Saved, the page loads again, and is left once that load has ended (see AppFixture.BackOnThePage).
            await Until(() => !info.IsRefreshing && page._viewModel.IsSuccess);

            // A fresh Open re-reads the server, so this checks the saved name rather than the one
            // left in memory.
            await NameOnTheInfoTab(await _app.Open(), "Beer tap Cathedral");
        });

        // J37: an emptied name is not sent; with nothing else changed the page is left.
        [Fact]
        public async Task AnEmptiedNameIsNotSent() => await _app.Keeping(new[] { Store.Equipment }, async () =>
        {
            var name = await NameOnTheInfoTab(await _app.Open(), "Beer tap Duomo");

            await Run(() => name.Edit(""));
            // An empty name is shown as a dash.
            Assert.Contains("-", Texts(name));
            await AppFixture.Shown<DiscoveryPage>();
            // The stored name is unchanged, which proves the empty name never reached the server.
            Assert.Equal("Beer tap Duomo", Store.Str(Store.Find(Store.Equipment, BeerTap), "name"));
        });

        // J38
        [Fact]
        public async Task TheDataTabShowsTemperaturesAlarmsHaccpAndLastSignOfLife()
        {
            var page = await _app.Open();
            var cloud = page._viewModel.EquipmentCloudViewModel;
            var data = Tab<EquipmentDataTab>(page, "DataPage");

            // Both temperature widgets and the alarms widget load asynchronously; everything
            // asserted after this depends on them.
            await Until(() => cloud.Temperatures.Count == 2 && cloud.AlarmsWidgetViewModel != null);
            Assert.Equal(new[] { "CABINET TEMPERATURE", "EVAPORATOR TEMPERATURE" }, cloud.Temperatures.Select(t => t.WidgetTitle));
            // Pending alarms are counted from the store as those of the beer tap with no closure
            // date. The count is compared as a string, because that is how the widget exposes it.
            var open = Store.Where(Store.Alarms, a => Store.Str(a, "equipmentGuid") == BeerTap && Store.Str(a, "closureDate") == null).Count;
            Assert.Equal(open.ToString(), cloud.AlarmsWidgetViewModel.PendingsAlarms);
            // The last sign of life must be a real value, not the translated not-available
            // placeholder.
            Assert.NotEqual(Helpers.TranslationHelper.Translate("generic_na"), cloud.LastSignOfLife);
            Assert.Contains(Texts(data), t => t?.StartsWith("An alarm is raised when the temperature is above 6") == true);
            await Widget<Pages.Equipment.Widget.HaccpWidgets.HaccpWidget>(data);
            Assert.Single(Find<StatusWidget>(data));
            // These section headings come from several widgets that render at different times, so
            // all of them are polled together.
            await Until(() => new[] { "ALARMS", "CLOSED IN THE LAST 2 DAYS", "HACCP CABINET TEMPERATURE", "DOORS OPENINGS STATUS", "MINUTES OPEN IN TOTAL" }
                .All(Texts(data).Contains));
        }

        // J88
        [Fact]
        public async Task TheDataTabShowsTheSalesOfItsProductsAndItsRanks()
        {
            var page = await _app.Open();
            var data = Tab<EquipmentDataTab>(page, "DataPage");

            var widget = await Widget<SalesWidget>(data);
            var sales = Texts(widget);
            // The total line is matched by its prefix and litre suffix only, because the figure
            // depends on the generated sales.
            Assert.Contains(sales, t => t.StartsWith("Total: ") && t.EndsWith(" L"));
            // The product listed first must appear before the second one in the text, which is how
            // the ranking is checked.
            Assert.True(sales.IndexOf("Lager Chiara") < sales.IndexOf("Rossa Doppio Malto"));
            Assert.Contains("Among Bar", sales);
            // The best product in its recipe's colour, with its logo.
            Assert.Equal(("#F2C14E", "recipe_lager.png"), Look(() => (Find<ProductStats>(widget)[0].Color, Find<ProductStats>(widget)[0].Image)));
            await Widget<SalesByWeeksWidget>(data);

            // Last week's sales on the same weekdays as this week's so far (up to yesterday).
            var today = TimeZoneInfo.ConvertTime(DateTime.Now, TimeZoneInfo.FindSystemTimeZoneById("Europe/Rome")).Date;
            // Goes back to last week's Monday. (dow + 6) % 7 counts days since Monday, where
            // Sunday is 0 in DayOfWeek. On a Wednesday (3) it gives 2, so Monday is today minus 9
            // days.
            var monday = today.AddDays(-7 - ((int)today.DayOfWeek + 6) % 7);
            // Counts the days from Monday up to and including yesterday. Yesterday Tuesday (2)
            // gives 8 % 7 + 1 = 2 days. On a Monday, yesterday is Sunday (0), giving 7, the whole
            // past week.
            var days = ((int)today.AddDays(-1).DayOfWeek + 6) % 7 + 1;
            // For each product and each of those days, units are summed over a one-day window
            // starting at last Monday plus d. The result is the total the week card should show
            // for the past period.
            var lastWeek = Sales.Products(Store, BeerTap).Sum(p => Enumerable.Range(0, days)
                .Sum(d => Sales.Units(BeerTap, p.Key, p.Value, monday.AddDays(d), monday.AddDays(d + 1))));
            // The first index card is the weekly one.
            var week = Find<IndexCard>(await Widget<SalesIndexesWidget>(data))[0];
            // The tolerance of 0.01 absorbs rounding in the card's value.
            Assert.Equal(lastWeek, Look(() => week.PastPeriodValue), 0.01);
        }

        // J41
        [Fact]
        public async Task TheIotTabShowsTheDeviceItsSetupAndItsSubscription()
        {
            var page = await _app.Open();
            var tab = Tab<EquipmentDeviceTab>(page, "DevicePage");

            // The device card must carry the installed device's code.
            Assert.Contains("SC4-123456", Texts(await Widget<TelemetryDeviceWidget>(tab)));
            await Until(() => Texts(Find<TelemetrySetupStatusWidget>(tab).Single()).Contains("Bar Duomo"));
            Assert.Contains("Active", Texts(await Widget<SubscriptionStatusWidget>(tab)));
            // A device with an active plan leaves the IoT tab header without its alarm mark.
            Assert.False(Tab<DynamicTabHeaderItem>(page, "IotEnablerTabHeader").IsAlarmVisible);
        }

        // J41: a device without a plan raises the alarm on the IoT tab.
        [Fact]
        public async Task ADeviceWithoutPlanMarksTheIotTab()
        {
            var page = await _app.Open(123458);
            // Open with this argument lands on a different equipment, confirmed by its key.
            Assert.Equal(FreezerCentrale, page._viewModel.Equipment.core.guid);
            // The alarm flag on the tab header is set after the subscription loads, so it is
            // polled.
            await Until(() => Tab<DynamicTabHeaderItem>(page, "IotEnablerTabHeader").IsAlarmVisible);
            Assert.Contains("No plan activated", Texts(await Widget<SubscriptionStatusWidget>(Tab<EquipmentDeviceTab>(page, "DevicePage"))));
        }

        // J42
        [Fact]
        public async Task TappingTheDeviceCardShowsItsInputConfiguration()
        {
            var page = await _app.Open();
            var card = await Widget<TelemetryDeviceWidget>(Tab<EquipmentDeviceTab>(page, "DevicePage"));

            await Run(card.Tap);
            // The input configuration page is found once it is shown, and its view model is then
            // awaited until loading finishes.
            var inputs = (InputConfigurationViewModel)(await AppFixture.Shown<InputConfigurationPage>()).BindingContext;
            await Until(() => inputs.IsLoadingFinish);
            Assert.False(inputs.IsConnectorDisconnectedT1);
            Assert.False(inputs.ShowNotConfiguredMenu);
            // In the seeded setup, connector T1 is configured and connector T4 is disconnected.
            Assert.True(inputs.IsConnectorDisconnectedT4);
        }

        // J43
        [Fact]
        public async Task TheToolsTabHoldsItsWidgetsInOrder()
        {
            var page = await _app.Open();
            var tab = Tab<EquipmentToolsTab>(page, "ToolsPage");

            await Widget<EquipmentOperationsWidget>(tab);
            // The layout that directly holds the operations widget is picked, so the order below
            // is that of its own children.
            var layout = Find<StackLayout>(tab).First(s => s.Children.OfType<EquipmentOperationsWidget>().Any());
            // The order is exact, so adding, removing or reordering widgets in the tools tab makes
            // this fail.
            Assert.Equal(new[] { typeof(EquipmentStockLevelWidget), typeof(EquipmentLockWidget), typeof(ConfigurableParametersWidget),
                typeof(ConfigurableAlarmParametersWidget), typeof(ProductsWidget), typeof(EquipmentOperationsWidget) }, layout.Children.Select(c => c.GetType()));
        }

        // J44
        [Fact]
        public async Task TheStockLevelSetInThePopupIsSavedAndShown() => await _app.Keeping(new[] { Store.StockLevels }, async () =>
        {
            var page = await _app.Open();
            var widget = await Widget<EquipmentStockLevelWidget>(Tab<EquipmentToolsTab>(page, "ToolsPage"));

            await Run(() => widget.FindByName<Button>("ButtonChange").SendClicked());
            // Popup waits for the stock level popup to be pushed after the change button is
            // clicked.
            var popup = await Popup<EquipmentStockLevelPopUp>();
            await Run(() => { popup.SetQuantity(60); popup.DoConfirm(); });
            // 60 units against the capacity of 120 checked in the next test gives the 50% the
            // confirmation asks about.
            await Until(() => Screen.Lines.Any(l => l.Contains("Set the stock level to 50%?")));
            await Until(() => (int)Store.FindBy(Store.StockLevels, s => Store.Str(s, "equipmentGuid") == BeerTap)["stock"] == 60);
            // The widget shows the saved quantity and the new percentage together.
            await Until(() => Texts(widget).Contains(" / ~60#") && Texts(widget).Contains("50%"));

            page = await _app.Open();
            // Until the widget exists, an empty ContentView stands in for it so Texts can run and
            // the condition simply stays false.
            await Until(() => Texts(Find<EquipmentStockLevelWidget>(Tab<EquipmentToolsTab>(page, "ToolsPage")).FirstOrDefault() ?? new ContentView()).Contains(" / ~60#"));
        });

        // J44: more than the capacity is refused with the highest quantity allowed.
        [Fact]
        public async Task AStockAboveTheCapacityIsRefused()
        {
            var page = await _app.Open();
            var widget = await Widget<EquipmentStockLevelWidget>(Tab<EquipmentToolsTab>(page, "ToolsPage"));

            await Run(() => widget.FindByName<Button>("ButtonChange").SendClicked());
            var popup = await Popup<EquipmentStockLevelPopUp>();
            // Notes how many screen lines exist so that only lines added after the confirm are
            // checked for an alert.
            var alerts = Screen.Lines.Count;
            await Run(() => { popup.SetQuantity(130); popup.DoConfirm(); });

            // 130 exceeds the capacity of 120, so the popup shows the maximum and keeps Confirm
            // disabled.
            Assert.Contains("Max 120", Texts(popup));
            Assert.False(Find<Button>(popup).Single(b => b.Text == "Confirm").IsEnabled);
            Assert.DoesNotContain(Screen.Lines.Skip(alerts), l => l.Contains("alert"));
            // The seeded stock of 84 is still there, so nothing was sent; no Keeping is needed
            // because nothing is written.
            Assert.Equal(84, (int)Store.FindBy(Store.StockLevels, s => Store.Str(s, "equipmentGuid") == BeerTap)["stock"]);
        }

        // J45
        [Fact]
        public async Task TheEquipmentIsLockedForTheChosenReasonAndUnlocked() => await _app.Keeping(new[] { Store.Equipment }, async () =>
        {
            var page = await _app.Open();
            var widget = await Widget<EquipmentLockWidget>(Tab<EquipmentToolsTab>(page, "ToolsPage"));
            Assert.Contains("Unlocked", Texts(widget));

            // The answer is queued before the click, because the reason dialog takes its choice
            // from this queue as soon as it opens.
            Screen.NextAnswers.Enqueue("Maintenance");
            await Run(() => widget.ChangeButton.SendClicked());
            await Until(() => Texts(widget).Contains("Maintenance"));
            // Choosing that reason stores its key under the equipment's _lock object.
            Assert.Equal("ba000000-0000-4000-8000-000000000002", Store.Str(Store.Find(Store.Equipment, BeerTap)["_lock"] as JsonObject, "reason"));

            page = await _app.Open();
            widget = await Widget<EquipmentLockWidget>(Tab<EquipmentToolsTab>(page, "ToolsPage"));
            Assert.Contains("Locked", Texts(widget));
            // A second click on a locked equipment unlocks it without asking for a reason.
            await Run(() => widget.ChangeButton.SendClicked());
            await Until(() => Texts(widget).Contains("Unlocked"));
            // Unlocking removes the _lock entry altogether rather than clearing its reason.
            Assert.Null(Store.Find(Store.Equipment, BeerTap)["_lock"]);
        });

        // J46
        [Fact]
        public async Task ASetPointInRangeIsSentAndOneOutOfRangeIsNot() => await _app.Keeping(new[] { Store.Sections }, async () =>
        {
            var page = await _app.Open();
            var widget = await Widget<EquipmentSetPointWidget>(Tab<EquipmentToolsTab>(page, "ToolsPage"));
            var setPoint = (Telneria.ViewModels.EquipmentPageVM.Widgets.EquipmentSettingsSection.EquipmentSetPointViewModel)widget.BindingContext;
            await Until(() => setPoint.UserValue == "4");
            // The seeded set point of 4 has a range from -2 to 8, which the widget shows as its
            // labels.
            Assert.Equal(new[] { "Min -2°C", "Max 8°C" }, new[] { setPoint.MinLabelText, setPoint.MaxLabelText });
            Assert.Superset(new HashSet<string> { "Set point", "Current set point" }, Texts(widget).ToHashSet());
            var save = Find<Button>(widget).Single();

            await Run(() => { setPoint.UserValue = "12"; save.SendClicked(); });
            // A rejected value produces no change to wait for, so a short fixed delay gives a send
            // the chance to happen before checking that none did.
            await Task.Delay(300);
            // 12 is above the maximum of 8, so the stored value is still 4.
            Assert.Equal("4", Value(Section(BeerTap, SetPointSection)));
            Assert.True(setPoint.IsSuccess);

            await Run(() => { setPoint.UserValue = "6"; save.SendClicked(); });
            // 6 lies within -2 to 8, so it is sent and saved.
            await Until(() => Value(Section(BeerTap, SetPointSection)) == "6");

            page = await _app.Open();
            widget = await Widget<EquipmentSetPointWidget>(Tab<EquipmentToolsTab>(page, "ToolsPage"));
            // After reopening, the widget loads 6 from the server, not from the earlier view
            // model.
            await Until(() => ((Telneria.ViewModels.EquipmentPageVM.Widgets.EquipmentSettingsSection.EquipmentSetPointViewModel)widget.BindingContext).UserValue == "6");
        });

        // J46: with only a minimum, a value above it is sent.
        [Fact]
        public async Task ASetPointWithOnlyAMinimumIsSent() => await _app.Keeping(new[] { Store.Sections }, async () =>
        {
            var section = Section(BeerTap, SetPointSection);
            // The Values entry under key "1" is set to "-" in the seeded section, leaving the
            // widget with only a minimum.
            section["Content"]![0]!["Data"]!["Values"]!["1"]!["Value"]!["Value"] = "-";
            // The edited section is written back with Replace before the page opens, so the app
            // loads it in that form.
            Store.Replace(Store.Sections, s => Store.Str(s, "equipmentGuid") == BeerTap && Store.Str(s, "sectionGuid") == SetPointSection, section);
            var page = await _app.Open();
            var widget = await Widget<EquipmentSetPointWidget>(Tab<EquipmentToolsTab>(page, "ToolsPage"));
            var setPoint = (Telneria.ViewModels.EquipmentPageVM.Widgets.EquipmentSettingsSection.EquipmentSetPointViewModel)widget.BindingContext;
            await Until(() => setPoint.UserValue == "4");

            await Run(() => { setPoint.UserValue = "12"; Find<Button>(widget).Single().SendClicked(); });
            // With no maximum, 12, which the previous test saw refused, is now saved.
            await Until(() => Value(Section(BeerTap, SetPointSection)) == "12");
        });

        // J47
        [Fact]
        public async Task AnAlarmParameterOfTheServerSectionIsSaved() => await _app.Keeping(new[] { Store.Sections }, async () =>
        {
            var page = await _app.Open();
            // The first single-element settings item on the tools tab is the door alarm delay, as
            // asserted below.
            var item = await Widget<DefaultSingleElement>(Tab<EquipmentToolsTab>(page, "ToolsPage"));
            var parameter = (DefaultSingleElementViewModel)item.BindingContext;
            await Until(() => parameter.Value == "15");
            Assert.Equal("DOOR ALARM DELAY", parameter.Name);
            Assert.True(parameter.Editable);

            await Run(() => { parameter.Value = "20"; Find<Button>(item).Single().SendClicked(); });
            // The new value lands in the alarm section, not the set-point section.
            await Until(() => Value(Section(BeerTap, AlarmSection)) == "20");
        });

        // J48
        [Fact]
        public async Task AProductChosenForASelectionIsSavedInThePlanogram() => await _app.Keeping(new[] { Store.Planograms }, async () =>
        {
            var page = await _app.Open();
            var products = await Widget<ProductsWidget>(Tab<EquipmentToolsTab>(page, "ToolsPage"));

            await Run(() => Tap(products.FindByName<View>("WidgetContainer")));
            var step = await AppFixture.Shown<ProductsConfigurationStepPage>();
            // The step shows five selections once the planogram has loaded.
            await Until(() => Find<SelectionTmp>(step).Count == 5);
            // The tower's third selection (empty), then Cola in the picker.
            await Run(() => Tap(Find<Image>(Find<SelectionTmp>(step)[2]).First(i => i.GestureRecognizers.Any())));
            await Run(() => Tap(Find<Image>(step.FindByName<StackLayout>("RecipesSelector"))[4]));
            await Task.Delay(600); // a tap within half a second of the one before is taken as a double tap
            await Run(() => Find<Button>(step).Single(b => b.Text == "Save").SendClicked());

            // The new recipe must be in the first dispenser's third selection, matching the index
            // tapped above.
            await Until(() => Store.Str(Store.FindBy(Store.Planograms, p => Store.Str(p, "equipmentGuid") == BeerTap)["dispensers"]![0]!["selections"]![2]!["recipe"] as JsonObject, "guid")
                              == "a1000000-0000-4000-8000-000000000004");
            // Another selection stays without a recipe, so the save changed only the selection
            // that was picked.
            Assert.Null(Store.FindBy(Store.Planograms, p => Store.Str(p, "equipmentGuid") == BeerTap)["dispensers"]![1]!["selections"]![1]!["recipe"]);
            // After saving, the app returns to the equipment page.
            await AppFixture.Shown<EquipmentTabbedPage>();
        });

        /// <summary>
        /// Fires every tap recognizer on the view directly, since no real touch happens in these
        /// tests; views without one are left untouched.
        /// </summary>
        private static void Tap(View view)
        {
            foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>())
                tap.SendTapped(view);
        }

        // J49
        [Fact]
        public async Task TheOperationsMenuOffersWhatTheDeviceAndPermissionsAllow()
        {
            var page = await _app.Open();
            var menu = await Widget<EquipmentOperationsWidget>(Tab<EquipmentToolsTab>(page, "ToolsPage"));

            // The exact list and order depend on the seeded device and the user's permissions.
            Assert.Equal(new[] { "Probes calibration", "HACCP configuration", "Alarm configuration", "Device configuration", "Movement", "Disassociate", "Delete equipment" },
                Find<SingleOperationWidget>(menu).Select(o => o.Option));
            // Choose picks the named option from the operations widget on the page.
            await Choose(page, "HACCP configuration");
            await AppFixture.Shown<HaccpConfigurationRecapPage>();
        }

        // J51
        [Fact]
        public async Task TheDeviceTestsAreListedAndAnInstallationTestIsCertified() => await _app.Keeping(new[] { Store.DeviceTests }, async () =>
        {
            var page = await _app.Open();
            var operations = await Widget<DeviceOperationsWidget>(Tab<EquipmentDeviceTab>(page, "DevicePage"));

            // Setting the list's selected item is what triggers navigation, as a tap on that row
            // would.
            await Run(() => operations.FindByName<ListView>("List").SelectedItem = "Device tests");
            var testsPage = await AppFixture.Shown<DeviceTestsPage>();
            var tests = (DeviceTestsViewModel)testsPage.BindingContext;
            await Until(() => tests.TestToShow.Count == 3 && tests.IsSuccess);
            Assert.Equal(new[] { "Flowmeters test", "Reading test", "Installation test" }, tests.TestToShow.Select(t => t.TestName));

            var list = Find<ListView>(testsPage).Single();
            // Row 2 is the installation test, the third entry in the order asserted above.
            await Run(() => list.NotifyRowTapped(2, null));
            var detail = await AppFixture.Shown<DeviceInstallationTestDetailPage>();
            var installation = (DeviceTestInstallationViewModel)detail.BindingContext;
            await Until(() => installation.Data != null);
            Assert.False(installation.Data.Certified);

            await Run(() => Find<Button>(detail).Single(b => b.Text == "Certify test").SendClicked());
            await Until(() => installation.Data.Certified && installation.Certification != null);
            // Certifying stores a _certification object on the device test record.
            Assert.NotNull(Store.Find(Store.DeviceTests, InstallationTest123456)["_certification"]);

            // Back on the list, the reading test's detail.
            await Run(() => App.NavigationService.GoBack(1));
            await AppFixture.Shown<DeviceTestsPage>();
            // The list reloads on return, so the wait happens before the next tap.
            await Until(() => tests.IsSuccess && tests.TestToShow.Count == 3);
            await Task.Delay(600); // a tap within half a second of the one before is taken as a double tap
            // Row 1 is the reading test.
            await Run(() => list.NotifyRowTapped(1, null));
            var readingPage = await AppFixture.Shown<DeviceReadingTestDetailPage>();
            var reading = (DeviceTestReadingViewModel)readingPage.BindingContext;
            await Until(() => reading.IsSuccess);
            Assert.Contains("Cabinet temperature: 4.2 °C", reading.Readings);
            Assert.Superset(new HashSet<string> { "Product", "Syrup" }, Texts(readingPage).ToHashSet());
        });

        // J54
        [Fact]
        public async Task DisassociatingTheDeviceLeavesTheEquipmentWithoutIt() => await _app.Keeping(new[] { Store.DeviceInstallations }, async () =>
        {
            var page = await _app.Open();
            await Widget<EquipmentOperationsWidget>(Tab<EquipmentToolsTab>(page, "ToolsPage"));

            await Choose(page, "Disassociate");
            // A confirmation dialog comes first; its left button confirms.
            var confirm = await Popup<FancyAlertDialog>();
            await Run(() => confirm.OnLeftButtonTapped(null, EventArgs.Empty));
            // A second popup runs the uninstall itself.
            await Popup<UninstallDeviceDialog>();
            await Until(() => Store.Str(Store.Find(Store.DeviceInstallations, Installation123456), "removalDate") != null);
            // The test ends only once every popup is closed and the page has dropped its device.
            await Until(() => !PopupNavigation.Instance.PopupStack.Any() && page._viewModel.TelemetryDevice == null);
            Assert.False(page._viewModel.HasTelemetryDevice);
        });

        // J55
        [Fact]
        public async Task DeletingTheEquipmentRemovesItAndLeavesThePage() =>
            await _app.Keeping(new[] { Store.Equipment, Store.EquipmentInstallations, Store.DeviceInstallations }, async () =>
            {
                var page = await _app.Open();
                await Widget<EquipmentOperationsWidget>(Tab<EquipmentToolsTab>(page, "ToolsPage"));

                await Choose(page, "Delete equipment");
                var confirm = await Popup<FancyAlertDialog>();
                // The confirmation names the installed device by its code.
                Assert.Contains("SC4-123456", confirm.Text);
                await Run(() => confirm.OnLeftButtonTapped(null, EventArgs.Empty));
                await AppFixture.Shown<DiscoveryPage>();
                // Deleting removes the equipment record and also closes its device installation,
                // which keeps the record but sets its removal date.
                Assert.Null(Store.Find(Store.Equipment, BeerTap));
                Assert.NotNull(Store.Str(Store.Find(Store.DeviceInstallations, Installation123456), "removalDate"));
            });

        // J56
        [Fact]
        public async Task APhotoTakenOnTheDataTabIsUploadedWithThePhonesPosition() => await _app.Keeping(new[] { Store.Media }, async () =>
        {
            // A unique file name under the temp folder keeps parallel or repeated runs from
            // sharing a photo.
            var photo = Path.Combine(Path.GetTempPath(), "telneria-photo-" + Guid.NewGuid().ToString("N") + ".png");
            // A tiny 8 by 8 bitmap encoded as PNG is enough to stand in for a captured image.
            using (var bitmap = new SKBitmap(8, 8))
            using (var file = File.Create(photo))
                bitmap.Encode(file, SKEncodedImageFormat.Png, 100);
            // The photo's path is passed through this process-wide environment variable before the
            // camera button is pressed.
            Environment.SetEnvironmentVariable("PLUGIN_MEDIA_IMAGE", photo);
            try
            {
                var page = await _app.Open();
                var data = Tab<EquipmentDataTab>(page, "DataPage");

                await Run(() => Find<Button>(data).Single(b => b.Text == "+").SendClicked());
                // Re-queries the store on every call so the polling below sees the upload once it
                // arrives.
                JsonObject Media() => Store.FindBy(Store.Media, m => Store.Str(m, "_equipmentGuid") == BeerTap);
                await Until(() => Media()?["GeoPosition"] != null);
                // The latitude is compared to three decimal places.
                Assert.Equal(45.4642, (double)Media()["GeoPosition"]!["latitude"]!, 3);
                await Until(() => data.FindByName<StackLayout>("PhotosStack").Children.Count == 1);

                // Calls the tap handler of the first photo item directly to open the gallery.
                await Run(() => ((EquipmentPhotoItem)data.FindByName<StackLayout>("PhotosStack").Children[0]).OnTapK(null, null));
                var gallery = await AppFixture.Shown<EquipmentPhotoDisplayer>();
                // Coordinates are shown as "latitude, longitude"; only their start is compared.
                await Until(() => gallery.CurrentPhotoCoordinates?.StartsWith("45.4642, 9.19") == true);
                Assert.Equal("Demo User", gallery.CurrentPhotoOwner);
            }
            finally
            {
                // The variable and the file are cleared even when an assertion fails, because the
                // variable is process-wide and later tests would otherwise see it.
                Environment.SetEnvironmentVariable("PLUGIN_MEDIA_IMAGE", null);
                File.Delete(photo);
            }
        });
    }
}
