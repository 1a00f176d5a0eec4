/*
 * These tests drive the device association wizard end to end, against simulated Bluetooth boards
 * and the fixture's in-process server store. They check both what each step shows and what it
 * writes to the store. Every test runs inside Restoring, which takes a snapshot of the store
 * collections listed in Changed and brings board 123459 into range. When the test ends, Restoring
 * logs out, stops scanning and writes the snapshot back. Helpers chain the wizard's steps, so each
 * test only spells out the step it is about. Thin wrappers over AppFixture run UI actions on the
 * main thread and poll for conditions with Until.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Bluetooth;
using Plugin.BLE;
using Plugin.BLE.Simulation;
using Rg.Plugins.Popup.Services;
using Telneria.Models.Api.DeviceModels;
using Telneria.Models.Api.EquipmentModels;
using Telneria.Models.Api.LocationsModels;
using Telneria.Pages.AssociationProcess.ChangeOwnerStep;
using Telneria.Pages.AssociationProcess.DeviceStep;
using Telneria.Pages.AssociationProcess.DeviceStep.ConnectionStep;
using Telneria.Pages.AssociationProcess.DeviceStep.Reclaim;
using Telneria.Pages.AssociationProcess.DeviceStep.SC4.InputConfiguration;
using Telneria.Pages.AssociationProcess.DeviceStep.SC4.SideSelection;
using Telneria.Pages.AssociationProcess.EquipmentStep;
using Telneria.Pages.AssociationProcess.LocationStep;
using Telneria.Pages.AssociationProcess.NetworkStatusStep;
using Telneria.Pages.AssociationProcess.ProductsConfigurationStep;
using Telneria.Pages.AssociationProcess.RecapStep;
using Telneria.Pages.AssociationProcess.TestStep;
using Telneria.Pages.AssociationProcess.ThermostatStep;
using Telneria.Pages.Locations;
using Telneria.Pages.Main.Flyout;
using Telneria.Pages.Settings.User.SubscriptionsTrial;
using Telneria.Server;
using Telneria.Services.Data.RestApi.network;
using Telneria.Templates;
using Telneria.Templates.ValbeVan;
using Telneria.ViewModels.AssociationProcess;
using Telneria.ViewModels.AssociationProcess.SC4Direct;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace Telneria.Tests
{
    /// <summary>Area K: the device association wizard, on the simulated boards.</summary>
    [Collection("App")]
    public class AssociationTests
    {
        /// <summary>
        /// Store keys read or changed by several tests: two boards, the service instance a test
        /// adds for board 123459, a location and the logged-in user's company. The Device57 and
        /// Device59 keys belong to the boards whose codes end in 123457 and 123459.
        /// </summary>
        private const string Device57 = "d0000000-0000-4000-8000-000000123457",
            Device59 = "d0000000-0000-4000-8000-000000123459",
            Service59 = "ee000000-0000-4000-8000-000000123459",
            HotelNavigli = "10000000-0000-4000-8000-000000000004",
            DemoCompany = "c0000000-0000-4000-8000-000000000001";

        /// <summary>What a run of the wizard may change on the server.</summary>
        private static readonly string[] Changed =
        {
            Store.Companies, Store.Devices, Store.DeviceInstallations, Store.DeviceTests, Store.Equipment, Store.EquipmentInstallations,
            Store.Locations, Store.Plants, Store.Configurations, Store.HaccpConfigurations, Store.Planograms, Store.ServiceInstances,
            Store.DeviceLogs
        };

        /// <summary>
        /// The fixture is shared by every test in the "App" collection. xUnit does not run tests of
        /// one collection in parallel, so these tests take turns on the same app and server.
        /// </summary>
        private readonly AppFixture _app;

        /// <summary>
        /// xUnit injects the collection's fixture instance here.
        /// </summary>
        public AssociationTests(AppFixture app)
        {
            _app = app;
        }

        /// <summary>
        /// Read through the fixture on each use, so every assertion and update goes to the server
        /// store the app is talking to.
        /// </summary>
        private Store Store => _app.Server.Store;

        /// <summary>Runs test with board 123459 powered near the phone, then puts the server's data back.</summary>
        private async Task Restoring(Func<Task> test)
        {
            // The snapshot is taken before the test touches anything, keyed by collection name, so
            // the finally block can rebuild exactly these collections. Collections outside Changed
            // are not rebuilt.
            var saved = Changed.ToDictionary(c => c, c => Store.All(c));
            // Single throws unless exactly one simulated peripheral carries board id 123459, so
            // the test fails before it starts if the simulation is set up differently.
            var board = CrossBluetoothLE.Simulated.Peripherals.Single(p => p.Board.BoardId == 123459);
            // In range, the board shows up in scans. That is why the device step of the first test
            // lists four nearby devices.
            board.InRange = true;
            try
            {
                // Logging out first makes each test start from the login page, whatever state the
                // previous test left.
                await AppFixture.Unlinked();
                await test();
            }
            finally
            {
                // The cleanup sits in finally, so the board is taken out of range, the app logged
                // out, scanning stopped and the store rebuilt even when an assertion has failed.
                board.InRange = false;
                await AppFixture.Unlinked();
                await BleManager.Instance.StopScan();
                foreach (var (collection, records) in saved)
                {
                    // An always-true predicate empties the collection. The saved records are then
                    // added back one by one, in their saved order.
                    Store.RemoveWhere(collection, _ => true);
                    records.ForEach(r => Store.Add(collection, r));
                }
            }
        }

        // J68
        [Fact]
        public async Task TheNearbyDevicesTheServerKnowsAreListedAndOneIsChosen() => await Restoring(async () =>
        {
            // DeviceStep logs in and opens "Associate device", then returns the first step of the
            // wizard.
            var page = await DeviceStep();
            var step = Model<DeviceStepViewModel>(page);
            // The list fills from the scan and the server asynchronously, so the count is polled
            // rather than read once.
            await Until(() => step.DevicesList.Count == 4);
            Assert.Equal("Device unassociated", step.DevicesList.Single(d => d.Core.code == "SC4-123459").InstalledIn);

            // The toggle is set on the main thread because it is a bound property. The filter
            // leaves only SC4-123459, the one listed device with no installation.
            await AppFixture.OnMain(() => step.ShowUninstalledDevices = true);
            Assert.Equal(new[] { "SC4-123459" }, step.DevicesList.Select(d => d.Core.code));
            // Switched back so the full list is available when SC2-123458 is chosen next.
            await AppFixture.OnMain(() => step.ShowUninstalledDevices = false);

            // Choosing a device owned by another company raises an alert naming that owner. The
            // wizard still goes on to the connection step.
            await Choose(page, "SC2-123458");
            Assert.NotNull(Alert("The device belongs to Bar Centrale Srl"));
            // Connected waits for the connection step's Next button. The chosen device is then
            // read back through the process's device step view model.
            Assert.Equal("SC2-123458", (await Connected()).Process.DeviceStepViewModel.Device.Core.code);
        });

        // J69
        [Fact]
        public async Task ADeviceIsSearchedByItsCodeAndChosen() => await Restoring(async () =>
        {
            var step = Model<DeviceStepViewModel>(await DeviceStep());
            // SearchDevice runs on the main thread and opens the search page on top of the device
            // step.
            await AppFixture.OnMain(step.SearchDevice);
            var page = await Shown<SearchDeviceStepPage>();
            var search = Model<SearchDeviceStepViewModel>(page);

            // Typing into the SearchBar starts the search. The test then waits until one result is
            // listed and refreshing has stopped.
            await AppFixture.OnMain(() => page.FindByName<SearchBar>("SearchBar").Text = "123458");
            await Until(() => search.DevicesList.Count == 1 && !search.IsRefreshing);
            await Tap(page, "DevicesListView", o => ((TelemetryDevice)o).Core.code == "SC2-123458");

            await Connected();
            // The device tapped on the search page becomes the result of the original device
            // step's view model. The search therefore feeds the same step it was opened from.
            Assert.Equal("d0000000-0000-4000-8000-000000123458", step.GetResult().Core.guid);
        });

        // J69: a partner of the manufacturer starts the wizard from the search
        [Fact]
        public async Task APartnerOfTheManufacturerStartsBySearchingTheDevice() => await Restoring(async () =>
        {
            // Giving the demo company a parent makes "Associate device" open the search page
            // directly, not the device list.
            Store.Update(Store.Companies, DemoCompany, c => c["parentGuid"] = "18668c2e-978c-11e7-952d-525400c5f801");
            await FromTheMenu("Associate device");
            var page = await Shown<SearchDeviceStepPage>();
            // A single modal page shows that the search page is the root of the wizard here.
            Assert.Single(Screen.ModalStack);

            await AppFixture.OnMain(() => page.FindByName<SearchBar>("SearchBar").Text = "SC2");
            await Tap(page, "DevicesListView", o => ((TelemetryDevice)o).Core.code == "SC2-123458");
            await Connected();
        });

        // J70: reclaiming is offered to the users of a customer company
        [Fact]
        public async Task ADeviceIsReclaimedWithItsCodeAndPin() => await Restoring(async () =>
        {
            // FromTheMenu logs in as customer.user. It puts off the trial that this user is
            // offered, then picks "Reclaim device".
            await FromTheMenu("Reclaim device", "customer.user", "Customer#1");
            var reclaim = Model<ReclaimStepViewModel>(await Shown<ReclaimStepPage>());

            // Code, PIN and the command run in one main-thread action, so the command sees both
            // values.
            await AppFixture.OnMain(() =>
            {
                reclaim.DeviceCode = "SC4-123459";
                reclaim.DevicePin = "3917";
                reclaim.OnReclaimDeviceCommand.Execute(null);
            });

            // After a reclaim the wizard goes straight to the test step. The device's data owner
            // in the store becomes the customer's company.
            await Shown<TestStepPage>();
            Assert.Equal(Device59, reclaim.DeviceViewModel.GetResult().Core.guid);
            Assert.Equal("c0000000-0000-4000-8000-000000000002", Store.Str(Store.Find(Store.Devices, Device59), "dataOwnerGuid"));
        });

        // J70: what the code checks before and after asking the server
        [Fact]
        public async Task AReclaimTellsAWrongPinAnInvalidCodeAndAnUnknownDevice() => await Restoring(async () =>
        {
            await FromTheMenu("Reclaim device", "customer.user", "Customer#1");
            var reclaim = Model<ReclaimStepViewModel>(await Shown<ReclaimStepPage>());
            // The local helper fills code and PIN and runs the reclaim. It waits for HasError,
            // then returns the error text shown.
            async Task<string> Reclaim(string code, string pin)
            {
                await AppFixture.OnMain(() =>
                {
                    reclaim.DeviceCode = code;
                    reclaim.DevicePin = pin;
                    reclaim.OnReclaimDeviceCommand.Execute(null);
                });
                await Until(() => reclaim.HasError);
                return reclaim.Error;
            }

            // Each case breaks one rule. A letter in the PIN fails the 4–10 digit rule. A space
            // and "!" make the code invalid. A wrong PIN for a real device fails the device
            // challenge. An unknown code is not found.
            Assert.Equal("The PIN must be made of 4 to 10 digits", await Reclaim("SC4-123459", "39a7"));
            Assert.Equal("Invalid code", await Reclaim("SC4 123459!", "3917"));
            Assert.Equal("Invalid device challenge", await Reclaim("SC4-123459", "1111"));
            Assert.Equal("Device not found", await Reclaim("SC4-999999", "3917"));
            // No error moves the wizard on: the reclaim page is still in front.
            Assert.IsType<ReclaimStepPage>(Screen.CurrentPage);
        });

        // J71
        [Fact]
        public async Task TheTestStepWaitsUntilTheDevicePassesItsInstallationTest() => await Restoring(async () =>
        {
            // A board without a passed installation test is sent to the test step, not to the
            // connection step.
            await Choose(await DeviceStep(), "SC4-123459");
            var page = await Shown<TestStepPage>();
            var test = Model<TestStepViewModel>(page);
            // After 1.5 s without a test record the step still shows no date. It does not pass on
            // its own.
            await Task.Delay(1500);
            Assert.Null(test.PassedTestDate);

            // The test record is added while the step is open. The Until that follows shows the
            // step picks it up by itself.
            InstallationTestPassed();
            await Until(() => test.PassedTestDate != null);
            // The time comes from the record's executionDateFormatted field, added by
            // InstallationTestPassed.
            Assert.Contains("10:15", test.PassedTestDate);
            Assert.Superset(new HashSet<string> { "Installation test", "The device passed its installation test", "Tested on " + test.PassedTestDate },
                AppFixture.Texts(page).ToHashSet());

            // OnNext is invoked by name through AppFixture. Once the test has passed it leads on
            // to the connection step.
            await Handler(page, "OnNext");
            Assert.Equal("SC4-123459", (await Connected()).Process.DeviceStepViewModel.Device.Core.code);
        });

        // J72
        [Fact]
        public async Task TheChosenDeviceIsConnectedOverBluetoothAndItsFirmwareChecked() => await Restoring(async () =>
        {
            await Choose(await DeviceStep(), "SC2-123458");
            var connection = await Connected();

            // The board id 123458 is read from the device the Bluetooth manager connected to, not
            // from the server record.
            Assert.Equal(123458u, BleManager.Instance.ConnectedDevice.IdDevice);
            Assert.Equal("Connected with SC2 SC2-123458", connection.ConnectionText);
            Assert.Equal("The device's firmware is up to date", connection.FirmwareUploadText);
            // The simulated board logs the requests it received. A READ_INFO_REQ among them shows
            // the firmware check read the board's info.
            Assert.Contains(Board.Code.READ_INFO_REQ, CrossBluetoothLE.Simulated.Peripherals.Single(p => p.Board.BoardId == 123458).Board.Received);
        });

        // J73
        [Fact]
        public async Task TheNetworkStatusOfTheDeviceIsReadOverBluetooth() => await Restoring(async () =>
        {
            await Choose(await DeviceStep(), "SC4-123456");
            await Run((await Connected()).NextCommand);
            // After the connection step, the network status is read from the board over Bluetooth.
            var status = Model<NetworkStatusStepViewModel>(await Shown<NetworkStatusStep>());

            // SignalPower is filled asynchronously. The test waits until it is set and refreshing
            // has stopped before reading its fields.
            await Until(() => status.SignalPower != null && !status.IsRefreshing);
            Assert.True(status.SignalPower.RegisteredToNetwork);
            Assert.False(status.SignalPower.WifiConnection);
            Assert.Equal("4G", status.SignalPower.NetworkType);
            Assert.Equal(-71, status.SignalPower.SignalStrenght);
            Assert.True(status.SignalPower.ConnectedToVebox);

            // Next on the network status goes to the location step.
            await Run(status.NextCommand);
            await Shown<LocationStepPage>();
        });

        // J74
        [Fact]
        public async Task TheLocationIsChosenAfterAWarningWhenItsOwnerIsNotTheDevices() => await Restoring(async () =>
        {
            // ToTheLocationStep chooses the device, passes connection and network status, and
            // returns the location step.
            var page = await ToTheLocationStep(await DeviceStep(), "SC2-123458");
            var locations = Model<LocationStepViewModel>(page);
            // Three other locations are listed. The device's current location is shown apart from
            // them, with its owner text.
            await Until(() => locations.LocationList.Count == 3);
            // The device's own location is offered apart from the list.
            Assert.Equal("The location belongs to Bar Centrale Srl", locations.Location.LocationOwnerText);
            Assert.DoesNotContain(locations.LocationList, l => l.core.name == "Bar Centrale");

            // Choosing a location owned by a company other than the device's owner first raises a
            // confirmation alert.
            await ChooseLocation(page, "Hotel Navigli");

            Assert.NotNull(Alert("The equipment will be installed at a location of Telneria Demo Service. Continue?"));
            var equipment = Model<EquipmentStepViewModel>(await Shown<EquipmentStepPage>());
            // The equipment step receives the chosen location's core.
            Assert.Equal("Hotel Navigli", equipment.LocationCore.name);
        });

        // J75
        [Fact]
        public async Task ANewLocationIsPlacedOnTheMapAndCreated() => await Restoring(async () =>
        {
            var page = await ToTheLocationStep(await DeviceStep(), "SC4-123456");
            // The create button opens the location form. The map tap on the form opens the map
            // picker.
            await Handler(page, "OnCreateButtonClicked");
            var formPage = await Shown<CreateLocationStepPage>();
            var form = Model<CreateLocationStepViewModel>(formPage);
            await Handler(formPage, "OnMapTapped");
            var picker = await Shown<LocationMapPicker>();
            // The address is typed into the picker's search bar. OnSearchButtonPressed resolves
            // it, and OnConfirmClicked takes it back to the form.
            await AppFixture.OnMain(() => picker.FindByName<SearchBar>("AddressSearchBar").Text = "Via Dante 5, 20121 Milano MI, Italy");
            await Handler(picker, "OnSearchButtonPressed");
            await Handler(picker, "OnConfirmClicked");
            await Shown<CreateLocationStepPage>();

            // Creating with no name only sets the required-field error. The form stays open and no
            // location is added.
            await Run(form.CreateLocationCommand);
            Assert.Equal("This field is required", form.LocationNameError);

            await AppFixture.OnMain(() =>
            {
                // Name, phone and the create command go in one main-thread action, so the command
                // sees the filled fields.
                form.LocationName = "Bar Dante";
                form.LocationPhone = "0288001234";
                form.CreateLocationCommand.Execute(null);
            });
            await Shown<LocationStepPage>();

            // The new location is found by the name in its core object. Address, coordinates and
            // owner are then read from that core.
            var created = Store.FindBy(Store.Locations, l => Store.Str(l["core"] as JsonObject, "name") == "Bar Dante")["core"];
            // The coordinates are the ones the address search resolved. The owner is the company
            // of the logged-in user.
            Assert.Equal(("Via Dante 5, 20121 Milano MI, Italy", 45.4668, 9.1839, DemoCompany),
                ((string)created["address"]["fullAddress"], (double)created["geoPosition"]["latitude"], (double)created["geoPosition"]["longitude"], (string)created["dataOwnerGuid"]));
            // The newly created location appears first in the list.
            Assert.Equal("Bar Dante", Model<LocationStepViewModel>(page).LocationList[0].core.name);
        });

        // J76
        [Fact]
        public async Task EquipmentIsCreatedByItsCodeAndTheDeviceInstalledInIt() => await Restoring(async () =>
        {
            var locations = await ToTheLocationStep(await DeviceStep(), "SC2-123458");
            await ChooseLocation(locations, "Hotel Navigli");
            var page = await Shown<EquipmentStepPage>();
            // The create button only works once CanCreateEquipment turns true, so the test waits
            // for it.
            await Until(() => Model<EquipmentStepViewModel>(page).CanCreateEquipment);
            await Handler(page, "OnCreateButtonClicked");
            var form = await Shown<CreateEquipmentStepPage>();

            // Searching the customer code C-2001 shows the spinners layout once the lookup is
            // done.
            await AppFixture.OnMain(() => form.FindByName<Entry>("SearchBar").Text = "C-2001");
            await Handler(form, "OnSearchButtonPressed");
            await Until(() => form.FindByName<StackLayout>("SpinnersLayout").IsVisible);
            var types = form.FindByName<Picker>("TypeList");
            // The type is picked by its position in the picker's items. If no item is named "Glass
            // door fridge", FindIndex gives -1 and nothing is selected.
            await AppFixture.OnMain(() => types.SelectedIndex = types.ItemsSource.Cast<EquipmentModel>().ToList().FindIndex(t => t.type == "Glass door fridge"));
            await Run(form.FindByName<Button>("btnConfirm").Command);
            // For this SC2 board, confirming the equipment leads straight to the recap.
            await Shown<RecapStepPage>();

            // The new equipment is found by its customer code, and its model is checked against
            // the model key for the chosen type.
            var equipment = Store.FindBy(Store.Equipment, e => Store.Str(e["customerCode"] as JsonObject, "code") == "C-2001");
            Assert.Equal("30000000-0000-4000-8000-000000000002", Store.Str(equipment, "model"));
            // The board is installed in the new equipment only: its installation in Freezer Centrale has ended.
            Assert.Equal(new[] { Store.Key(equipment) }, Store.Where(Store.DeviceInstallations, i => Store.Str(i, "device") == "d0000000-0000-4000-8000-000000123458"
                                                                                                && Store.Str(i, "removalDate") == null).Select(i => Store.Str(i, "equipment")));
            // The new equipment also has an open equipment installation at a plant whose location
            // is Hotel Navigli.
            Assert.Contains(Store.Key(equipment), Store.All(Store.EquipmentInstallations).Where(i => Store.Str(i, "removalDate") == null
                && Store.Str(Store.Find(Store.Plants, Store.Str(i, "plant")), "location") == "10000000-0000-4000-8000-000000000004").Select(i => Store.Str(i, "core")));
        });

        // J77 (the board's last firmware update is marked KO: it is not updated again on connection)
        [Fact]
        public async Task AnInputOfAnSc4DirectIsConfiguredWithItsHaccpLimits() => await Restoring(async () =>
        {
            // Marking the board's cfStatus as KO in the store happens before the device is chosen,
            // so the connection step reads it.
            Store.Update(Store.Devices, Device57, d => d["cfStatus"] = "KO");
            await Choose(await DeviceStep(), "SC4-123457");
            await Run((await Connected()).NextCommand);
            await Run(Model<NetworkStatusStepViewModel>(await Shown<NetworkStatusStep>()).NextCommand);
            var sidePage = await Shown<SideSelectionStepPage>();
            var side = Model<SideSelectionStepViewModel>(sidePage);
            // The side text is filled after loading. The test waits for it and for refreshing to
            // stop.
            await Until(() => side.ConfiguredInputText != null && !side.IsRefreshing);
            Assert.Equal("Side Front: 2 of 4 inputs configured", side.ConfiguredInputText);
            await Run(side.OnTapSideBCommand);
            // The alert line appears asynchronously after the tap, so it is polled with Until
            // rather than checked once.
            await Until(() => Alert("\"Side B has no inputs or outputs\" \"There is nothing to configure on Side B.\"") != null);

            // Side A, labelled Front, opens the input selection page for that side.
            await Run(side.OnTapSideACommand);
            var inputs = await Shown<InputSelectionStepPage>();
            await Until(() => !Model<InputSelectionStepViewModel>(inputs).IsRefreshing);
            Assert.Superset(new HashSet<string> { "The inputs of side Front", "2 inputs configured (at most 10)", "SC4 Direct measures Cabinet temperature" },
                AppFixture.Texts(inputs).ToHashSet());
            // The inputs not yet configured are DeviceInputTmp views inside NotConfiguredLayout.
            // Probe 2 is picked by name.
            var probe2 = inputs.FindByName<StackLayout>("NotConfiguredLayout").Children.Cast<DeviceInputTmp>().Single(i => i.Name == "Probe 2");
            await Handler(probe2, "OnConfigureButtonClicked");
            var input = Model<InputConfigurationStepViewModel>(await Shown<InputConfigurationStepPage>());
            // The input form loads its diagnostics and preselects equipment. The test waits for
            // more than one diagnostic and for refreshing to stop.
            await Until(() => input.DiagnosticsCollection.Count > 1 && !input.IsRefreshing);
            Assert.Equal("Fridge Brera", input.SelectedEquipment.core.name);

            // Selecting "Cabinet temperature" by index makes the HACCP section visible once it has
            // loaded.
            await AppFixture.OnMain(() => input.DiagnosticsCollectionSelectedIndex = input.DiagnosticsCollection.ToList().FindIndex(d => d.Key == "Cabinet temperature"));
            await Until(() => input.IsHaccpVisible && !input.IsRefreshing);
            await AppFixture.OnMain(() =>
            {
                // HACCP is switched on with limits 1 and 5, then the configuration is created, all
                // in one main-thread action.
                input.HaccpStepViewModel.IsSwitchEnabled = true;
                input.HaccpStepViewModel.MinTemp = 1;
                input.HaccpStepViewModel.MaxTemp = 5;
                input.CreateConfigurationCommand.Execute(null);
            });
            await Shown<InputSelectionStepPage>();
            await Until(() => !Model<InputSelectionStepViewModel>(inputs).IsRefreshing);
            // After saving, only Probe 3 is left unconfigured, so Probe 2 has moved to the
            // configured inputs.
            Assert.Equal(new[] { "Probe 3" }, inputs.FindByName<StackLayout>("NotConfiguredLayout").Children.Cast<DeviceInputTmp>().Select(i => i.Name));

            // The device's configuration holds one dataConfiguration entry per input. The one for
            // Probe 2 carries the chosen diagnostic type and target equipment.
            var entry = Store.FindBy(Store.Configurations, c => Store.Str(c, "deviceGuid") == Device57)["dataConfiguration"].AsArray()
                .Single(d => (string)d["dataSource"]["name"] == "Probe 2");
            Assert.Equal(("e0000000-0000-4000-8000-000000000001", "40000000-0000-4000-8000-000000000002"), ((string)entry["diagnosticType"], (string)entry["targetEquipmentGuid"]));
            var haccp = Store.FindBy(Store.HaccpConfigurations, h => Store.Str(h, "equipmentGuid") == "40000000-0000-4000-8000-000000000002");
            // The limits are stored on the equipment's HACCP configuration as numbers, 1.0 and
            // 5.0.
            Assert.Equal((1.0, 5.0), ((double)haccp["minTemperature"], (double)haccp["maxTemperature"]));

            // Back from the inputs returns to side selection. Next there goes on to the recap of
            // board SC4-123457.
            await Handler(inputs, "OnBackButtonPressed");
            await Shown<SideSelectionStepPage>();
            await Handler(sidePage, "OnNextClicked");
            Assert.Equal("SC4-123457", (await Shown<RecapStepPage>()).ViewModel.DeviceName);
        });

        // J78
        [Fact]
        public async Task TheProductsOfAnSc4BeerAreConfiguredInTheWizard() => await Restoring(async () =>
        {
            // ToTheProductsStep keeps board 123456 at its location and on its equipment, and opens
            // the products step.
            var page = await ToTheProductsStep();
            var widgets = page.FindByName<StackLayout>("ProductsContainer").Children;
            // One widget per dispenser. The test waits until both have been built.
            await Until(() => widgets.Count == 2);

            // The tile is the SelectionTmp of the given column inside a dispenser's widget. Single
            // throws if the column is missing or repeated.
            SelectionTmp Tile(int dispenser, int column) => widgets[dispenser].Descendants().OfType<SelectionTmp>().Single(s => s.Selection.column == column);
            // Tapping the product image opens the recipe selector. Its children are offset by one
            // from Recipes, so child i+1 is recipe i. With a null name no recipe matches,
            // FindIndex gives -1, and child 0 is tapped, which clears the selection.
            async Task Put(int dispenser, int column, string recipe)
            {
                await Tapped(Tile(dispenser, column).FindByName<Image>("ImageProduct"));
                var recipes = Model<ProductsConfigurationViewModel>(page).Recipes;
                await Tapped(page.FindByName<StackLayout>("RecipesSelector").Children[recipes.FindIndex(r => r.name == recipe) + 1]);
            }
            // Column 2 of dispenser 0 gets Weiss. Column 0 of dispenser 1 is cleared through child
            // 0.
            await Put(0, 2, "Weiss");
            await Put(1, 0, null);
            await Handler(page, "OnSaveClicked");
            await Shown<RecapStepPage>();

            // The saved planogram's dispensers are read from the store by equipment key.
            var planogram = Store.FindBy(Store.Planograms, p => Store.Str(p, "equipmentGuid") == "40000000-0000-4000-8000-000000000001")["dispensers"];
            // The recipe key saved at dispenser 0, selection 2 is looked up among the recipes and
            // must be named Weiss.
            Assert.Equal("Weiss", Store.Str(Store.Find(Store.Recipes, (string)planogram[0]["selections"][2]["recipe"]["guid"]), "name"));
            // The cleared selection is saved with no recipe.
            Assert.Null(planogram[1]["selections"][0]["recipe"]);
        });

        // J79
        [Fact]
        public async Task TheThermostatChosenGetsItsConfigurationUploadedOverBluetooth() => await Restoring(async () =>
        {
            // The test record is added before the board is chosen, so the test step finds it as
            // soon as it opens.
            InstallationTestPassed();
            await Choose(await DeviceStep(), "SC4-123459");
            var test = await Shown<TestStepPage>();
            await Until(() => Model<TestStepViewModel>(test).PassedTestDate != null);
            await Handler(test, "OnNext");
            await Run((await Connected()).NextCommand);
            await Run(Model<NetworkStatusStepViewModel>(await Shown<NetworkStatusStep>()).NextCommand);
            await ChooseLocation(await Shown<LocationStepPage>(), "Hotel Navigli");
            await ChooseEquipment(await Shown<EquipmentStepPage>(), "Freezer Navigli");
            var thermostat = Model<ThermostatStepViewModel>(await Shown<ThermostatStepPage>());
            // The two thermostat models load asynchronously. The save button shows once the step
            // is ready.
            await Until(() => thermostat.Thermostats.Count == 2 && thermostat.IsSaveButtonVisible);
            Assert.Equal(new[] { "Dixell XR06CX", "Eliwell ID974" }, thermostat.Thermostats.Select(t => t.name));

            // Setting the model on the main thread updates the page, which then shows "Thermostat
            // found".
            await AppFixture.OnMain(() => thermostat.ThermostatModel = thermostat.Thermostats[0]);
            Assert.Contains("Thermostat found", AppFixture.Texts(Screen.CurrentPage));
            await Run(thermostat.SaveCommand);
            await Shown<RecapStepPage>();

            // The simulated board keeps what was uploaded to it. The first upload, read as ASCII
            // text, must start with the thermostat header.
            var board = CrossBluetoothLE.Simulated.Peripherals.Single(p => p.Board.BoardId == 123459).Board;
            Assert.StartsWith("THERMOSTAT 3 12", System.Text.Encoding.ASCII.GetString(board.Uploaded(1)));
            // The chosen thermostat model is also stored on the equipment, under its _thermostat
            // field.
            Assert.Equal("e8000000-0000-4000-8000-000000000001", (string)Store.Find(Store.Equipment, "40000000-0000-4000-8000-000000000005")["_thermostat"]["modelGuid"]);
        });

        // J80 (demo.user's company serves its own customers here: it may hand a location over)
        [Fact]
        public async Task TheLocationIsTransferredToAnotherCustomersEmailWhenSaved() => await Restoring(async () =>
        {
            // ToTheChangeOwnerStep marks the company as customer-oriented and runs board 123459 up
            // to the change-of-owner step.
            var page = await ToTheChangeOwnerStep();
            var owner = Model<ChangeOwnerViewModel>(page);
            // ShowOtherForm reveals the e-mail field for handing the location to another customer.
            await AppFixture.OnMain(() => owner.ShowOtherForm = true);
            // The helper sets the e-mail and presses Next, then returns the error it produced. A
            // null error means the step moved on.
            async Task<string> Next(string email)
            {
                await AppFixture.OnMain(() => owner.Email = email);
                await Handler(page, "OnNextClicked");
                return owner.EmailError;
            }

            // The checks are a malformed address, then the logged-in user's own address, then a
            // valid address, which reaches the recap.
            Assert.Equal("The e-mail address is not valid", await Next("carla.rossi"));
            Assert.Equal("You cannot use your own e-mail address", await Next("demo.user@telneria.example"));
            Assert.Null(await Next("carla.rossi@barcentrale.example"));
            var recap = (await Shown<RecapStepPage>()).ViewModel;
            Assert.Equal("carla.rossi@barcentrale.example", recap.OwnerEmail);

            // Saving the recap closes the wizard and returns to the menu.
            await Run(recap.OnSaveCommand);
            await AppFixture.InTheMenu();
            // Both the location and the device now belong to the other customer's company.
            Assert.Equal("c0000000-0000-4000-8000-000000000002", (string)Store.Find(Store.Locations, HotelNavigli)["core"]["dataOwnerGuid"]);
            Assert.Equal("c0000000-0000-4000-8000-000000000002", Store.Str(Store.Find(Store.Devices, Device59), "dataOwnerGuid"));
        });

        // J81
        [Fact]
        public async Task TheTrialOfferedDuringTheAssociationIsActivatedWhenAccepted() => await Restoring(async () =>
        {
            // With the service instance present, Next on the change-of-owner step shows the trial
            // page instead of the recap.
            var page = await ToTheChangeOwnerStep(withService: true);
            await Handler(page, "OnNextClicked");
            var trialPage = await Shown<SubscriptionTrialPage>();
            var trials = Model<SubscriptionTrialViewModel>(trialPage);
            await Until(() => trials.PlanInfos.Count == 1);
            // The service has no plan until the trial is started.
            Assert.Null(Store.Find(Store.ServiceInstances, Service59)["plan"]);

            // The plan is chosen through the CoverFlowView's SelectedItem, then the trial is
            // started.
            await AppFixture.OnMain(() => trialPage.FindByName<PanCardView.CoverFlowView>("CoverFlowView").SelectedItem = trials.PlanInfos[0]);
            await Handler(trialPage, "OnStartTrialTapped");
            var recap = (await Shown<RecapStepPage>()).ViewModel;

            // The service instance now has a TRIAL plan in ACTIVE status. The recap loads it
            // asynchronously.
            Assert.Equal(("TRIAL", "ACTIVE"), ((string)Store.Find(Store.ServiceInstances, Service59)["plan"]["plan"], (string)Store.Find(Store.ServiceInstances, Service59)["plan"]["status"]));
            await Until(() => recap.HasSubscriptions);
            Assert.Equal("Free trial", recap.ActivePlan.planDefinition.title);
        });

        // J81: a trial left for later is not activated
        [Fact]
        public async Task ATrialLeftForLaterIsNotActivated() => await Restoring(async () =>
        {
            await Handler(await ToTheChangeOwnerStep(withService: true), "OnNextClicked");
            // "Later" opens a popup explaining that the trial can be activated later. Its left
            // button closes it and the wizard goes on.
            await Handler(await Shown<SubscriptionTrialPage>(), "OnLaterClicked");
            await Until(() => PopupNavigation.Instance.PopupStack.Count == 1);
            Assert.Contains("The trial is not activated now: you can activate it later from your subscriptions.", AppFixture.Texts(PopupNavigation.Instance.PopupStack[0]));
            await AppFixture.OnMain(() => ((FancyAlertDialog)PopupNavigation.Instance.PopupStack[0]).OnLeftButtonTapped(null, EventArgs.Empty));

            var recap = (await Shown<RecapStepPage>()).ViewModel;
            // The one-second wait gives any late subscription load time to show up before the test
            // checks there is none.
            await Task.Delay(1000);
            Assert.False(recap.HasSubscriptions);
            Assert.Null(Store.Find(Store.ServiceInstances, Service59)["plan"]);
        });

        // J82
        [Fact]
        public async Task TheRecapShowsWhatIsAssociatedAndSavingClosesTheWizard() => await Restoring(async () =>
        {
            var products = await ToTheProductsStep();
            await Until(() => products.FindByName<StackLayout>("ProductsContainer").Children.Count == 2);
            // Saving the products untouched still leads on to the recap.
            await Handler(products, "OnSaveClicked");
            var page = await Shown<RecapStepPage>();
            var recap = page.ViewModel;

            // Subscriptions load asynchronously. The test waits before reading the active plan.
            await Until(() => recap.HasSubscriptions);
            Assert.Equal(("SC4-123456", "Bar Duomo", "Piazza del Duomo 1, 20122 Milano MI, Italy", "Yearly"),
                (recap.DeviceName, recap.LocationName, recap.LocationAddress, recap.ActivePlan.planDefinition.title));
            // The equipment container holds exactly one label, for the equipment the board is
            // installed in.
            Assert.Equal("Beer dispenser: Beer tap Duomo", page.FindByName<StackLayout>("EquipmentContainer").Descendants().OfType<Label>().Single().Text);
            Assert.Equal(2, page.FindByName<StackLayout>("ProductsContainer").Children.Count);

            await Run(recap.OnSaveCommand);
            await AppFixture.InTheMenu();
            // After saving, the menu is shown and no modal page is left, so the wizard is closed.
            Assert.Empty(Screen.ModalStack);
        });

        // J68-J82: a new board associated from the first step to the recap
        [Fact]
        public async Task ANewBoardIsAssociatedToNewEquipmentAtANewLocation() => await Restoring(async () =>
        {
            await Choose(await DeviceStep(), "SC4-123459");
            var test = await Shown<TestStepPage>();
            // The test record is added only after the test step is open, and the step picks it up
            // by polling.
            InstallationTestPassed();
            await Until(() => Model<TestStepViewModel>(test).PassedTestDate != null);
            await Handler(test, "OnNext");
            await Run((await Connected()).NextCommand);
            await Run(Model<NetworkStatusStepViewModel>(await Shown<NetworkStatusStep>()).NextCommand);

            var locations = await Shown<LocationStepPage>();
            await Handler(locations, "OnCreateButtonClicked");
            var location = Model<CreateLocationStepViewModel>(await Shown<CreateLocationStepPage>());
            await AppFixture.OnMain(() =>
            {
                // The address is set directly on the location step's view model, bypassing the map
                // picker. Only the name is typed into the form.
                location.LocationStepViewModel.LocationAddress = new Address { fullAddress = "Corso Como 10, 20154 Milano MI, Italy" };
                location.LocationName = "Bar Como";
                location.CreateLocationCommand.Execute(null);
            });
            await ChooseLocation(await Shown<LocationStepPage>(), "Bar Como");

            var equipment = await Shown<EquipmentStepPage>();
            await Until(() => Model<EquipmentStepViewModel>(equipment).CanCreateEquipment);
            await Handler(equipment, "OnCreateButtonClicked");
            var form = await Shown<CreateEquipmentStepPage>();
            // No type is picked for C-3001 before confirming. The thermostat step follows, with
            // its defaults saved.
            await AppFixture.OnMain(() => form.FindByName<Entry>("SearchBar").Text = "C-3001");
            await Handler(form, "OnSearchButtonPressed");
            await Until(() => form.FindByName<StackLayout>("SpinnersLayout").IsVisible);
            await Run(form.FindByName<Button>("btnConfirm").Command);

            var thermostat = Model<ThermostatStepViewModel>(await Shown<ThermostatStepPage>());
            await Until(() => thermostat.IsSaveButtonVisible);
            await Run(thermostat.SaveCommand);
            var recap = (await Shown<RecapStepPage>()).ViewModel;
            Assert.Equal(("SC4-123459", "Bar Como"), (recap.DeviceName, recap.LocationName));
            await Run(recap.OnSaveCommand);
            await AppFixture.InTheMenu();

            // The new location's key is found by name. The board's open installation, the one with
            // a null removalDate, is read next.
            var barComo = Store.Key(Store.FindBy(Store.Locations, l => Store.Str(l["core"] as JsonObject, "name") == "Bar Como"));
            var installed = Store.FindBy(Store.DeviceInstallations, i => Store.Str(i, "device") == Device59 && Store.Str(i, "removalDate") == null);
            // The Views helpers read the store together with server-side relations. They check the
            // equipment's code, the equipment at the new location and the device's location name.
            Assert.Equal("C-3001", (string)Views.EquipmentCore(Store, Store.Str(installed, "equipment"))["customerCode"]["code"]);
            Assert.Equal(new[] { Store.Str(installed, "equipment") }, Views.EquipmentAt(Store, barComo));
            Assert.Equal("Bar Como", (string)Views.TelemetryDevice(Store, Device59)["location"]["name"]);
        });

        // J70, J10: a device reclaimed at login, installed nowhere yet, is taken into the wizard
        [Fact]
        public async Task ANewDeviceReclaimedAtLoginIsTakenIntoTheWizard() => await Restoring(async () =>
        {
            var login = await _app.LoginPage();
            // The reclaimed device is set before the credentials are typed, so the login itself
            // reclaims it and opens the wizard at the test step.
            Authenticator.Get().SetReclaimedDevice(new Models.Api.DeviceReclaim("3917", "SC4-123459"));
            await AppFixture.TypeCredentials(login, "customer.user", "Customer#1");

            await Shown<TestStepPage>();
            // The flyout menu exists, so the main app was built under the wizard.
            Assert.NotNull(App.FlyoutMenuPage);
            Assert.Equal("c0000000-0000-4000-8000-000000000002", Store.Str(Store.Find(Store.Devices, Device59), "dataOwnerGuid"));
            // The pending reclaim is cleared once it has been used.
            Assert.Null(Authenticator.Get().GetReclaimedDevice());
        });

        /// <summary>
        /// demo.user's company as a service company for its own customers, then board 123459 through
        /// its test, connection, Hotel Navigli, Freezer Navigli and thermostat to the change of owner.
        /// withService: the device's telemetry service exists, not yet subscribed.
        /// </summary>
        private async Task<ChangeOwnerStepPage> ToTheChangeOwnerStep(bool withService = false)
        {
            // With customerOriented set, the change-of-owner step follows the thermostat step.
            Store.Update(Store.Companies, DemoCompany, c => c["customerOriented"] = true);
            // The test record is added before the board is chosen, so the test step passes at
            // once.
            InstallationTestPassed();
            await Choose(await DeviceStep(), "SC4-123459");
            // The service instance is added before the test step and the steps after it run, so
            // the trial check at the change-of-owner step finds it.
            if (withService)
                Store.Add(Store.ServiceInstances, new JsonObject
                {
                    ["guid"] = Service59, ["_device"] = Device59, ["entityName"] = "SC4-123459", ["entityType"] = "DEVICE", ["logo"] = "",
                    ["nextPlan"] = null, ["plan"] = null, ["planOptions"] = null, ["productCode"] = "TELEMETRY", ["productName"] = "Telemetry service"
                });
            var test = await Shown<TestStepPage>();
            await Until(() => Model<TestStepViewModel>(test).PassedTestDate != null);
            await Handler(test, "OnNext");
            await Run((await Connected()).NextCommand);
            await Run(Model<NetworkStatusStepViewModel>(await Shown<NetworkStatusStep>()).NextCommand);
            await ChooseLocation(await Shown<LocationStepPage>(), "Hotel Navigli");
            await ChooseEquipment(await Shown<EquipmentStepPage>(), "Freezer Navigli");
            var thermostat = Model<ThermostatStepViewModel>(await Shown<ThermostatStepPage>());
            await Until(() => thermostat.IsSaveButtonVisible);
            await Run(thermostat.SaveCommand);
            return await Shown<ChangeOwnerStepPage>();
        }

        /// <summary>demo.user (or the user given) logged in, the menu entry with this title chosen.</summary>
        private async Task FromTheMenu(string title, string username = "demo.user", string password = "Demo#2026")
        {
            // Logs in on a fresh login page with the given credentials.
            await AppFixture.TypeCredentials(await _app.LoginPage(), username, password);
            // This user is offered a trial right after login. It is put off, and its popup closed,
            // before the menu can be reached.
            if (username == "customer.user")
            {
                // The trial the customer's device offers after login is left for later.
                await Handler(await Shown<SubscriptionTrialPage>(), "OnLaterClicked");
                await Until(() => PopupNavigation.Instance.PopupStack.Count == 1);
                await AppFixture.OnMain(() => ((FancyAlertDialog)PopupNavigation.Instance.PopupStack[0]).OnLeftButtonTapped(null, EventArgs.Empty));
            }
            // InTheMenu returns the flyout page. Its flyout's binding context is the menu view
            // model.
            var menu = (FlyoutMenuViewModel)(await AppFixture.InTheMenu()).Flyout.BindingContext;
            // The menu item is chosen by its position. An unknown title gives -1 to Select.
            await AppFixture.OnMain(() => menu.Select(menu.MenuItems.ToList().FindIndex(i => i.Title == title)));
        }

        private async Task<DeviceStepPage> DeviceStep()
        {
            await FromTheMenu("Associate device");
            return await Shown<DeviceStepPage>();
        }

        /// <summary>A tap on the device of the first step's list.</summary>
        private static async Task Choose(DeviceStepPage page, string code)
        {
            // The list fills asynchronously from the scan and the server.
            var list = ((DeviceStepViewModel)page.BindingContext).DevicesList;
            TelemetryDevice device = null;
            // The lambda stores the match in device, so once Until returns, device holds the row
            // found.
            await Until(() => (device = list.FirstOrDefault(d => d.Core.code == code)) != null);
            // The tap handler is invoked with the device as the tapped item, group null and index
            // 0.
            await Handler(page, "OnDeviceTapped", new ItemTappedEventArgs(null, device, 0));
        }

        /// <summary>The connection step, once the device is connected and its firmware checked.</summary>
        private static async Task<ConnectionStepViewModel> Connected()
        {
            // ShowNextButton turns true only after the connection step finishes. The returned view
            // model can then be used to go on.
            var connection = Model<ConnectionStepViewModel>(await Shown<ConnectionStepPage>());
            await Until(() => connection.ShowNextButton);
            return connection;
        }

        /// <summary>From the device to the location step: connected, network status seen.</summary>
        private static async Task<LocationStepPage> ToTheLocationStep(DeviceStepPage page, string code)
        {
            await Choose(page, code);
            await Run((await Connected()).NextCommand);
            await Run(Model<NetworkStatusStepViewModel>(await Shown<NetworkStatusStep>()).NextCommand);
            return await Shown<LocationStepPage>();
        }

        /// <summary>Board 123456 kept at its location and on its beer tap: the products step.</summary>
        private async Task<ProductsConfigurationStepPage> ToTheProductsStep()
        {
            var locations = await ToTheLocationStep(await DeviceStep(), "SC4-123456");
            // Tapping the existing location keeps the board where it is. The equipment step then
            // lists its current equipment as cards.
            await Handler(locations, "OnExistingLocationTapped");
            var current = (await Shown<EquipmentStepPage>()).FindByName<StackLayout>("EquipmentsContainer").Children;
            await Until(() => current.Count == 1);
            // The only card is tapped, and for this board that opens the products step.
            await Handler(current[0], "OnCardTapped");
            return await Shown<ProductsConfigurationStepPage>();
        }

        /// <summary>
        /// Rows of LocationListView are Location objects, matched by core name.
        /// </summary>
        private static Task ChooseLocation(LocationStepPage page, string name) =>
            Tap(page, "LocationListView", o => ((Location)o).core.name == name);

        /// <summary>
        /// Rows of EquipmentListView are EquipmentWithNews, matched by the name of the wrapped
        /// equipment.
        /// </summary>
        private static Task ChooseEquipment(EquipmentStepPage page, string name) =>
            Tap(page, "EquipmentListView", o => ((EquipmentWithNews)o).equipment.core.name == name);

        /// <summary>Board 123459 reports the installation test it passed once powered.</summary>
        private void InstallationTestPassed() => Store.Add(Store.DeviceTests, new JsonObject
        {
            ["deviceGuid"] = Device59, ["componentGuid"] = null, ["componentCode"] = null, ["componentDummy"] = true,
            ["testType"] = "INSTALLATION_TEST", ["passed"] = true, ["executionDate"] = "2026-02-02T10:15:00+01:00",
            ["executionDateFormatted"] = "2026-02-02 10:15", ["diagnostics"] = new JsonArray()
        });

        /// <summary>
        /// Taps the first row of the named list view for which the predicate is true.
        /// </summary>
        private static Task Tap(Page page, string list, Func<object, bool> row) => AppFixture.TapRow(page, list, row);

        /// <summary>
        /// Invokes the named event handler on the target through AppFixture, with optional event
        /// arguments.
        /// </summary>
        private static Task Handler(object target, string name, EventArgs args = null) => AppFixture.Tap(target, name, args);

        /// <summary>A tap on a view that a TapGestureRecognizer watches.</summary>
        private static async Task Tapped(View view)
        {
            // The 600 ms pause leaves time for the views to settle before the tap.
            await Task.Delay(600);
            // SendTapped is found by reflection among public and non-public instance methods, so
            // the gesture's Tapped handlers run as on a real tap.
            var send = typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)!;
            await AppFixture.OnMain(() =>
            {
                // The recognizers are copied to a list first, so a handler that changes the view's
                // recognizers does not break the loop.
                foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                    send.Invoke(tap, new object[] { view });
            });
        }

        /// <summary>
        /// Runs a command on the main thread with a null parameter.
        /// </summary>
        private static Task Run(System.Windows.Input.ICommand command) => AppFixture.OnMain(() => command.Execute(null));

        /// <summary>
        /// The page's binding context, cast to the expected view model. A wrong type throws
        /// InvalidCastException.
        /// </summary>
        private static T Model<T>(Page page) => (T)page.BindingContext;

        /// <summary>
        /// Waits, through AppFixture, until a page of type T is shown, and returns it.
        /// </summary>
        private static Task<T> Shown<T>() where T : Page => AppFixture.Shown<T>();

        /// <summary>
        /// Polls the condition through AppFixture until it holds.
        /// </summary>
        private static Task Until(Func<bool> condition) => AppFixture.Until(condition);

        /// <summary>
        /// Returns the latest screen log line that is an alert containing the text, or null if
        /// there is none.
        /// </summary>
        private static string Alert(string text) => Screen.Lines.LastOrDefault(l => l.Contains("alert:") && l.Contains(text));
    }
}
