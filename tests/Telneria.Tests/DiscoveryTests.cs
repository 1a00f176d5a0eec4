/*
 * Runs the app's discovery screens end to end through the shared AppFixture. A test logs in, opens
 * a menu entry and acts as a user would: taps, list selections, search text, filter forms, map
 * circles and pins. These actions run on the UI thread via AppFixture.OnMain. The test then polls
 * with Until until the page's view model settles, and checks view models, visible controls and the
 * fixture server's Store. Tests also edit the Store's JSON collections to set up cases; Restoring
 * hands those collections, with the test body, to the fixture's Keeping. Taps go through UserTap,
 * 600 ms apart. Pages that connect to a simulated board are left via OpensEquipment, so no link
 * outlives a test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Plugin.BLE;
using SkiaSharp;
using Syncfusion.XForms.Buttons;
using Telneria.GraphicElements;
using Telneria.Pages.AssociationProcess.DeviceStep.ConnectionStep;
using Telneria.Helpers;
using Telneria.Pages.Discovery;
using Telneria.Pages.Equipment;
using Telneria.Pages.Equipment.Tabs;
using Telneria.Pages.Equipment.Widget.EquipmentPhoto;
using Telneria.Pages.Locations;
using Telneria.Pages.Main.Flyout;
using Telneria.Pages.Productivity;
using Telneria.Pages.Productivity.Widgets;
using Telneria.Server;
using Telneria.Templates;
using Telneria.ViewModels;
using Telneria.ViewModels.AssociationProcess;
using Telneria.ViewModels.Productivity;
using TelneRia.Pages.Locations.LocationMap;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace Telneria.Tests
{
    /// <summary>Area F: discovery, search, QR scan, nearest equipment, locations, map and productivity.</summary>
    [Collection("App")]
    public class DiscoveryTests
    {
        /// <summary>
        /// Store keys of two locations, used for direct Store lookups in the contact and deletion
        /// tests.
        /// </summary>
        private const string BarDuomo = "10000000-0000-4000-8000-000000000001",
            Brera = "10000000-0000-4000-8000-000000000002";

        private readonly AppFixture _app;

        /// <summary>
        /// xUnit passes the same AppFixture instance to every test of the "App" collection.
        /// </summary>
        public DiscoveryTests(AppFixture app)
        {
            _app = app;
        }

        /// <summary>
        /// The fixture server's data, read and changed directly to set up and check cases.
        /// </summary>
        private Store Store => _app.Server.Store;

        /// <summary>Logs in as demo.user and opens the menu entry titled title.</summary>
        private async Task<Page> Open(string title)
        {
            // Each test logs in again before opening its page.
            await AppFixture.TypeCredentials(await _app.LoginPage(), "demo.user", "Demo#2026");
            var menuPage = await AppFixture.InTheMenu();
            var menu = (FlyoutMenuViewModel)menuPage.Flyout.BindingContext;
            // The entry is picked by its position among the menu titles. Select runs on the main
            // thread because it navigates.
            await AppFixture.OnMain(() => menu.Select(menu.MenuItems.Select(i => i.Title).ToList().IndexOf(title)));
            // The page is read as the detail's current page right after the selection.
            return ((NavigationPage)menuPage.Detail).CurrentPage;
        }

        private static Task Until(Func<bool> condition) => AppFixture.Until(condition);

        private static T Named<T>(Element parent, string name) => parent.FindByName<T>(name);

        /// <summary>
        /// Runs a tap as a user makes it: not within half a second of the last one, which the app
        /// takes for a double tap and ignores.
        /// </summary>
        private static async Task UserTap(Action tap)
        {
            // 600 ms keeps each tap outside the half-second window in which the app ignores a
            // second tap.
            await Task.Delay(600);
            await AppFixture.OnMain(tap);
        }

        private static Task Click(Button button) => UserTap(button.SendClicked);

        private static async Task Back()
        {
            // Waits the same 600 ms before pressing back.
            await Task.Delay(600);
            await Screen.PressBackAsync();
        }

        /// <summary>Taps the first view under root (root too) that has a tap recognizer.</summary>
        private static Task Tap(View root) => UserTap(() =>
        {
            // Searches root and its descendants in the order Find yields them. First throws when
            // no view has a tap recognizer.
            var view = AppFixture.Find<View>(root).First(v => v.GestureRecognizers.OfType<TapGestureRecognizer>().Any());
            // SendTapped raises the recognizer's Tapped event with the view as sender, as a touch
            // would.
            view.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(view);
        });

        /// <summary>
        /// The equipment page is shown; the user looks at it and goes back, which ends what it
        /// started (its link to the board, its loads).
        /// </summary>
        private static async Task OpensEquipment()
        {
            var page = await AppFixture.Shown<EquipmentTabbedPage>();
            // Waits for the equipment to load. The Bluetooth wait applies only when the equipment
            // has a board.
            await Until(() => page.GetEquipment() != null);
            if (page.GetTelemetryDevice() != null)
                await Until(() => Bluetooth.BleManager.Instance.ConnectedDevice != null);
            // Leaving the page ends its board connection; the last wait keeps the next test from
            // starting while the link is still up.
            await Back();
            await Until(() => Bluetooth.BleManager.Instance.ConnectedDevice == null);
        }

        /// <summary>
        /// Setting SelectedItem raises the same selection event a user's tap would.
        /// </summary>
        private static Task Select(ListView list, object item) => UserTap(() => list.SelectedItem = item);

        // J24
        [Fact]
        public async Task TheRadarListsTheBoardsAroundWithTheirEquipmentAndOpensOne()
        {
            var page = (DiscoveryPage)await Open("Equipment discovery");
            var radar = (DiscoveryPageViewModel)page.BindingContext;
            // Each of the three simulated boards in range gives one entry once the scan and the
            // server lookup are done.
            await Until(() => radar.TelemetryDeviceAndTelemetryDeviceInstallationList.Count == 3);

            Assert.False(radar.IsRefreshing);
            var found = radar.TelemetryDeviceAndTelemetryDeviceInstallationList.ToList();
            // Entries are matched through the board's server code, which contains its board id.
            var duomo = found.Single(i => i.TelemetryDeviceField.Core.code == "SC4-123456");
            Assert.Equal("Beer tap Duomo", duomo.TelemetryDeviceInstallationField.equipment.name);
            // A board at the phone's position shows "Near you" instead of a distance.
            Assert.Equal("Near you", duomo.TelemetryDeviceField.HaversineDistance);
            // Bar Centrale is registered 2.2 km from the phone.
            var centrale = found.Single(i => i.TelemetryDeviceField.Core.code == "SC2-123458");
            // 2.2 km is shown as "2 km", and the board is flagged as away from its registered
            // position.
            Assert.Equal("2 km", centrale.TelemetryDeviceField.HaversineDistance);
            Assert.True(centrale.TelemetryDeviceField.IsWrongPosition);

            // Taps the row by its index in the list; no cell is passed.
            await UserTap(() => page.DevicesListView.NotifyRowTapped(found.IndexOf(duomo), null));
            await OpensEquipment();
        }

        [Fact]
        public async Task ABoardOnNoEquipmentIsOfferedForAssociation() => await Restoring(async () =>
        {
            // Setting a removal date on this installation leaves the board on no equipment.
            Store.Update(Store.DeviceInstallations, "90000000-0000-4000-8000-000000000001", i => i["removalDate"] = "2026-01-02T10:00:00+01:00");
            var page = await Radar();
            var radar = (DiscoveryPageViewModel)page.BindingContext;
            await Until(() => radar.TelemetryDeviceAndTelemetryDeviceInstallationList.Count == 3);
            // The radar marks that board's entry as having no installation.
            Assert.True(radar.TelemetryDeviceAndTelemetryDeviceInstallationList.Single(i => i.TelemetryDeviceField.Core.code == "SC4-123456").IsDeviceInstallationsEmpty);

            // The search lists it first, as a device.
            await PanelButton(page, 0);
            var search = await AppFixture.Shown<AllEquipmentPage>();
            var found = (AllEquipmentViewModel)search.BindingContext;
            // Seven entries, one more than the six of the plain search, because the free board is
            // listed too, and first.
            await Until(() => !found.IsRefreshing && found.EquipmentsAndDevicesList.Count == 7);
            Assert.Equal("SC4-123456", found.EquipmentsAndDevicesList[0].Device.Core.code);

            await Select(Named<ListView>(search, "EquipmentsAndDevicesListView"), found.EquipmentsAndDevicesList[0]);
            // Selecting a free board opens the association at its connection step.
            var connection = (ConnectionStepViewModel)(await AppFixture.Shown<ConnectionStepPage>()).BindingContext;
            // The association (another job) connects to the board and checks its firmware; then
            // the user leaves it.
            await Until(() => connection.ShowNextButton);
            // Leaving brings back the search; the last wait makes sure the association's board
            // link has closed.
            await Back();
            await AppFixture.Shown<AllEquipmentPage>();
            await Until(() => Bluetooth.BleManager.Instance.ConnectedDevice == null);
        }, Store.DeviceInstallations);

        [Fact]
        public async Task WithNoBoardInRangeTheRadarKeepsSearching()
        {
            // Only the peripherals that were in range are taken out, and exactly those are put
            // back in finally, whatever the test's outcome.
            var inRange = CrossBluetoothLE.Simulated.Peripherals.Where(p => p.InRange).ToList();
            foreach (var p in inRange)
                p.InRange = false;
            try
            {
                var page = (DiscoveryPage)await Open("Equipment discovery");
                var radar = (DiscoveryPageViewModel)page.BindingContext;
                // What an earlier scan saw is listed until the first pass of this one ends.
                await Until(() => radar.TelemetryDeviceAndTelemetryDeviceInstallationList.Count == 0 && radar.IsRefreshing);
            }
            finally
            {
                foreach (var p in inRange)
                    p.InRange = true;
            }
        }

        /// <summary>
        /// Opens the discovery page through its menu title.
        /// </summary>
        private async Task<DiscoveryPage> Radar() => (DiscoveryPage)await Open("Equipment discovery");

        private static Task PanelButton(DiscoveryPage radar, int index) => AppFixture.OnMain(() =>
        {
            // Index 0 opens the equipment search and index 1 the nearby list. OnTap is called
            // directly on the main thread, without UserTap's delay.
            var button = Named<ExpandableBottomPanel>(radar, "BottomPanel").Buttons[index].Button;
            button.OnTap(button, EventArgs.Empty);
        });

        // J25
        [Fact]
        public async Task TheSearchListsEquipmentByCodeOrNameAndOpensOne()
        {
            await PanelButton(await Radar(), 0);
            var page = await AppFixture.Shown<AllEquipmentPage>();
            var search = (AllEquipmentViewModel)page.BindingContext;
            // Six entries with no search text.
            await Until(() => !search.IsRefreshing && search.EquipmentsAndDevicesList.Count == 6);

            // Each new search text starts a new search; every step waits for IsRefreshing to drop
            // before checking.
            await AppFixture.OnMain(() => Named<SearchBar>(page, "SearchBar").Text = "fridge");
            await Until(() => !search.IsRefreshing && search.EquipmentsAndDevicesList.Count == 2);
            // Two names contain "fridge", listed in the order the server returns them.
            Assert.Equal(new[] { "Fridge Duomo 2", "Fridge Brera" }, search.EquipmentsAndDevicesList.Select(i => i.Equipment.core.name));

            await AppFixture.OnMain(() => Named<SearchBar>(page, "SearchBar").Text = "nothing like this");
            // An empty result is reported as an error, not as an empty list.
            await Until(() => !search.IsRefreshing && search.HasError);
            Assert.Equal("No equipment", search.Error);

            // An equipment code matches exactly one entry, which is then opened.
            await AppFixture.OnMain(() => Named<SearchBar>(page, "SearchBar").Text = "C-1004");
            await Until(() => !search.IsRefreshing && search.EquipmentsAndDevicesList.Count == 1);
            await Select(Named<ListView>(page, "EquipmentsAndDevicesListView"), search.EquipmentsAndDevicesList[0]);
            await OpensEquipment();
        }

        // J26
        [Fact]
        public async Task TheNearestEquipmentAreThoseWithinTwoKilometres()
        {
            await PanelButton(await Radar(), 1);
            var page = await AppFixture.Shown<NearbyEquipmentPage>();
            var nearby = (NearbyEquipmentViewModel)page.BindingContext;
            // Waits for a non-empty result; the exact four names are checked next.
            await Until(() => !nearby.IsRefreshing && nearby.EquipmentsAndDevicesList.Count > 0);

            // Bar Centrale lies 2.2 km from the centre.
            Assert.Equal(new[] { "Beer tap Duomo", "Fridge Duomo 2", "Fridge Brera", "Freezer Navigli" },
                nearby.EquipmentsAndDevicesList.Select(i => i.Equipment.core.name));

            // The search text narrows only this nearby list. The equipment at the location 2.2 km
            // away is outside it, so the search gives "No equipment".
            await AppFixture.OnMain(() => Named<SearchBar>(page, "SearchBar").Text = "centrale");
            await Until(() => !nearby.IsRefreshing && nearby.HasError);
            Assert.Equal("No equipment", nearby.Error);
        }

        [Fact]
        public async Task DummyEquipmentWithABoardIsListedAsItsBoard() => await Restoring(async () =>
        {
            // Fridge Brera on the generic (dummy) model.
            Store.Update(Store.Equipment, "40000000-0000-4000-8000-000000000002", e => e["model"] = "30000000-0000-4000-8000-000000000004");
            // With its model switched to the generic one, that fridge's entry becomes its board's.
            await PanelButton(await Radar(), 1);
            var nearby = (NearbyEquipmentViewModel)(await AppFixture.Shown<NearbyEquipmentPage>()).BindingContext;
            await Until(() => !nearby.IsRefreshing && nearby.EquipmentsAndDevicesList.Count == 4);

            // Exactly one entry is a device; its code and location come from the board.
            var board = nearby.EquipmentsAndDevicesList.Single(i => i.isDevice);
            Assert.Equal("SC4-123457", board.Device.Core.code);
            Assert.Equal("Minimarket Brera", board.Device.Location.name);
            // The other three stay equipment, four entries in all.
            Assert.Equal(3, nearby.EquipmentsAndDevicesList.Count(i => i.isEquipment));
        }, Store.Equipment);

        // J27
        [Fact]
        public async Task AScannedCodeIsSearched()
        {
            // A unique temp path, deleted in finally.
            var image = Path.Combine(Path.GetTempPath(), "telneria-qr-" + Guid.NewGuid().ToString("N") + ".png");
            // The encoded text is the code the scan is expected to put in the search bar.
            WriteQrCode(image, "FV600-004561");
            // The scanner reads its code from this image. Resetting it to null in finally keeps it
            // out of later tests.
            ZXing.Mobile.ScanSource.ImagePath = image;
            try
            {
                await PanelButton(await Radar(), 0);
                var page = await AppFixture.Shown<AllEquipmentPage>();
                var search = (AllEquipmentViewModel)page.BindingContext;

                // Tapping the barcode image opens the scan page, which closes after reading and
                // returns to the search.
                await Tap(Named<Image>(page, "BarcodeImage"));
                await AppFixture.Shown<QRCordeScanPage>();
                await AppFixture.Shown<AllEquipmentPage>();

                // The scanned text becomes the search text, and the search then finds a single
                // fridge.
                Assert.Equal("FV600-004561", Named<SearchBar>(page, "SearchBar").Text);
                await Until(() => !search.IsRefreshing && search.EquipmentsAndDevicesList.Count == 1);
                Assert.Equal("Fridge Brera", search.EquipmentsAndDevicesList[0].Equipment.core.name);
            }
            finally
            {
                ZXing.Mobile.ScanSource.ImagePath = null;
                File.Delete(image);
            }
        }

        private static void WriteQrCode(string path, string text)
        {
            // ZXing renders the text as a QR code, 300 × 300 with a 2-module margin, into raw
            // pixel data.
            var pixels = new ZXing.BarcodeWriterPixelData
            {
                Format = ZXing.BarcodeFormat.QR_CODE,
                Options = new ZXing.Common.EncodingOptions { Width = 300, Height = 300, Margin = 2 }
            }.Write(text);
            // The bitmap takes the rendered size and a 4-byte BGRA unpremultiplied layout, so the
            // pixel bytes can be copied as they are.
            using var bitmap = new SKBitmap(new SKImageInfo(pixels.Width, pixels.Height, SKColorType.Bgra8888, SKAlphaType.Unpremul));
            // Copies all Pixels.Length bytes straight into the bitmap's memory.
            System.Runtime.InteropServices.Marshal.Copy(pixels.Pixels, 0, bitmap.GetPixels(), pixels.Pixels.Length);
            // Encoded as PNG. The same file also serves as a photo in the anomalous-location test.
            using var data = bitmap.Encode(SKEncodedImageFormat.Png, 100);
            File.WriteAllBytes(path, data.ToArray());
        }

        private async Task<LocationsPage> Locations() => (LocationsPage)await Open("Locations");

        /// <summary>
        /// Waits until loading ends with either entries or an error, so callers can check both
        /// outcomes.
        /// </summary>
        private static async Task<LocationViewModel> Listed(LocationsPage page)
        {
            var list = page.ViewModel;
            await Until(() => !list.IsRefreshing && (list.LocationList.Count > 0 || list.HasError));
            return list;
        }

        // J28
        [Fact]
        public async Task TheLocationsListShowsTheLocationsWithADeviceAndOpensOne()
        {
            var page = await Locations();
            var list = await Listed(page);

            // Three locations have a device installed and are listed in this order.
            Assert.Equal(new[] { "Bar Duomo", "Minimarket Brera", "Bar Centrale" }, list.LocationList.Select(l => l.core.name));
            // LocationsNumber is the server's total, equal to the list here because all three fit
            // in the first page.
            Assert.Equal(3, list.LocationsNumber);

            // Selecting the second row opens its detail.
            await Select(Named<ListView>(page, "LocationsListView"), list.LocationList[1]);
            var detail = await AppFixture.Shown<LocationsDetailPage>();
            Assert.Equal("Minimarket Brera", detail.ViewModel.Location.core.name);
        }

        [Fact]
        public async Task TheLocationsListLoadsItsNextPageAtItsEnd() => await Restoring(async () =>
        {
            // 40 more locations with Beer tap Duomo (and its device) installed: 43 in all.
            for (var i = 0; i < 40; i++)
            {
                // A fresh guid per location, used as its key and as the plant's location.
                var guid = Guid.NewGuid().ToString();
                // Each kiosk is a location of the same type at one shared position.
                Store.Add(Store.Locations, new JsonObject
                {
                    ["core"] = new JsonObject
                    {
                        ["guid"] = guid, ["code"] = $"KSK-{i:00}", ["name"] = $"Kiosk {i:00}", ["type"] = "70000000-0000-4000-8000-000000000001",
                        ["address"] = new JsonObject { ["fullAddress"] = $"Via Torino {i + 1}, Milano" },
                        ["geoPosition"] = new JsonObject { ["latitude"] = 45.46, ["longitude"] = 9.18 },
                        ["dataOwnerGuid"] = "c0000000-0000-4000-8000-000000000001", ["dataOwnerName"] = "Telneria Demo Service"
                    }
                });
                // Store.Add returns the stored object; Store.Key gives the key the installation's
                // plant refers to.
                var plant = Store.Add(Store.Plants, new JsonObject { ["location"] = guid });
                // A null removalDate keeps the installation current, so the kiosk counts as a
                // location with a device.
                Store.Add(Store.EquipmentInstallations, new JsonObject { ["core"] = "40000000-0000-4000-8000-000000000001", ["plant"] = Store.Key(plant), ["removalDate"] = null });
            }
            var page = await Locations();
            var list = await Listed(page);
            // The first load brings 40 of the 43, and CanLoadMore reports that more remain.
            Assert.Equal(40, list.LocationList.Count);
            Assert.Equal(43, list.LocationsNumber);
            Assert.True(list.CanLoadMore);

            // Scrolled to the last one.
            await AppFixture.OnMain(() => Named<ListView>(page, "LocationsListView").SendCellAppearing(new ViewCell { BindingContext = list.LocationList.Last() }));
            // The remaining three arrive and CanLoadMore turns false.
            await Until(() => !list.IsRefreshing && list.LocationList.Count == 43);
            Assert.False(list.CanLoadMore);
            // 43 distinct guids show the next page was appended without repeating rows.
            Assert.Equal(43, list.LocationList.Select(l => l.core.guid).Distinct().Count());
        }, Store.Locations, Store.Plants, Store.EquipmentInstallations);

        /// <summary>Opens the filters of the list once their choices are loaded.</summary>
        private static async Task<LocationsFiltersViewModel> Filters(LocationsPage page)
        {
            // Click waits 600 ms first; the filters page is the one shown after it.
            await Click(Named<Button>(page, "FiltersButton"));
            var filters = await AppFixture.Shown<LocationsFiltersPage>();
            return (LocationsFiltersViewModel)filters.BindingContext;
        }

        // J29
        [Fact]
        public async Task FiltersNarrowTheLocationsList()
        {
            var page = await Locations();
            var list = await Listed(page);
            // Reads the page's private _filtersViewModel by reflection and waits for its Loading
            // flag. If the field is renamed, GetField returns null and this line throws
            // NullReferenceException.
            await Until(() => ((LocationsFiltersViewModel)typeof(LocationsPage).GetField("_filtersViewModel",
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(page)).Loading);

            var filters = await Filters(page);
            // The page instance comes from Screen so its named controls can be reached.
            var filtersPage = (LocationsFiltersPage)Screen.CurrentPage;
            await UserTap(() =>
            {
                // Clearing the device filter lets locations without a device, such as the hotel,
                // be listed.
                Named<CheckBox>(filtersPage, "DevFilterCheckBox").IsChecked = false;
                // The HoReCa category: bars, restaurants and hotels.
                AppFixture.Find<CheckBox>(Named<StackLayout>(filtersPage, "LocationsTypeLayout")).First().IsChecked = true;
                // Applies by calling the page's handler directly, as the Apply button does.
                filtersPage.OnApplyButtonClicked(null, EventArgs.Empty);
            });
            await AppFixture.Shown<LocationsPage>();
            // Both the server total and the list must reach three.
            await Until(() => !list.IsRefreshing && list.LocationsNumber == 3 && list.LocationList.Count == 3);
            Assert.Equal(new[] { "Bar Duomo", "Bar Centrale", "Hotel Navigli" }, list.LocationList.Select(l => l.core.name));
            // The label shows that filters are applied.
            Assert.True(Named<Label>(page, "FiltersAppliedLabel").IsVisible);

            // "≠" is sent as "!=": HoReCa locations without exactly one equipment.
            filters = await Filters(page);
            filtersPage = (LocationsFiltersPage)Screen.CurrentPage;
            await UserTap(() =>
            {
                // Of those three, only the location whose equipment count differs from one
                // remains.
                Named<CheckBox>(filtersPage, "EquipFilterCheckBox").IsChecked = true;
                Named<Picker>(filtersPage, "EquipFilterPicker").SelectedItem = "≠";
                // The number is set on the view model directly.
                filters.InstallationsNumber = 1;
                filtersPage.OnApplyButtonClicked(null, EventArgs.Empty);
            });
            await AppFixture.Shown<LocationsPage>();
            await Until(() => !list.IsRefreshing && list.LocationsNumber == 1);
            Assert.Equal("Bar Duomo", list.LocationList.Single().core.name);

            await Filters(page);
            filtersPage = (LocationsFiltersPage)Screen.CurrentPage;
            await UserTap(() =>
            {
                // A search text matching nothing gives an empty list and "No locations".
                Named<SearchBar>(filtersPage, "SearchBarF").Text = "nowhere";
                filtersPage.OnApplyButtonClicked(null, EventArgs.Empty);
            });
            await AppFixture.Shown<LocationsPage>();
            await Until(() => !list.IsRefreshing && list.HasError);
            Assert.Empty(list.LocationList);
            Assert.Equal("No locations", list.Error);
        }

        /// <summary>The map of the locations page, once it pins the three locations around.</summary>
        private async Task<(LocationMap, Map)> LocationsMap()
        {
            // Opens the map view of the list and waits for the pins of the three locations.
            var page = await Locations();
            await Click(Named<Button>(page, "MapButton"));
            // After the click, MapContainer holds the map view.
            var map = (LocationMap)Named<ContentView>(page, "MapContainer").Content;
            var gmap = Named<Map>(map, "GMap");
            await Until(() => gmap.Pins.Count == 3);
            return (map, gmap);
        }

        // J30
        [Fact]
        public async Task TheMapPinsTheLocationsAroundAndOpensThem()
        {
            var (map, gmap) = await LocationsMap();
            // Two circles: index 0 is the big radius and index 1 the small one, as the taps below
            // show.
            Assert.Equal(2, gmap.Circles.Count);

            // The small circle: the locations within half the radius (5 km).
            await UserTap(() => gmap.Circles[1].SendTap());
            // Tapping a circle opens the list of locations inside that area, typed by which radius
            // it is.
            var near = await AppFixture.Shown<LocationInColoredAreaPage>();
            Assert.Equal(LocationInColoredAreaPageType.SMALL_RADIUS, near.Type);
            // All three locations fall inside the small circle.
            Assert.Equal(3, ((IEnumerable<Models.Api.LocationsModels.Location>)Named<ListView>(near, "LocationsListView").ItemsSource).Count());
            await Back();
            await AppFixture.Shown<LocationsPage>();

            // The radius down to 2 km: Bar Centrale (2.2 km) leaves the map.
            await UserTap(() =>
            {
                // Slider value 0 is its lowest setting. The new radius is sent as a finished drag.
                var slider = Named<Slider>(map, "Slider");
                slider.Value = 0;
                ((ISliderController)slider).SendDragCompleted();
            });
            // Pins are told apart by latitude: 45.4781 is the location 2.2 km away, and 45.4642
            // the one whose detail opens next.
            await Until(() => gmap.Pins.Count == 2);
            Assert.DoesNotContain(gmap.Pins, p => p.Position.Latitude == 45.4781);

            // Clicking a pin opens that location's detail.
            await UserTap(() => gmap.SendPinClicked(gmap.Pins.Single(p => p.Position.Latitude == 45.4642)));
            var detail = await AppFixture.Shown<LocationsDetailPage>();
            Assert.Equal("Bar Duomo", detail.ViewModel.Location.core.name);
        }

        [Fact]
        public async Task WithoutLocationsTheMapShowsTheAlarmsOnly()
        {
            var (map, gmap) = await LocationsMap();

            // With locations off, one circle remains and only the pins of locations with open
            // alarms.
            await UserTap(() => Named<Switch>(map, "ShowLocationSwitch").IsToggled = false);
            // One circle, the pins of Bar Duomo and Bar Centrale, which have open alarms.
            await Until(() => gmap.Circles.Count == 1 && gmap.Pins.Count == 2);
            // Latitudes are sorted so the check doesn't depend on pin order.
            Assert.Equal(new[] { 45.4642, 45.4781 }, gmap.Pins.Select(p => p.Position.Latitude).OrderBy(l => l));

            // The alarms cannot be switched off too: the locations come back, alarms or not.
            await UserTap(() => Named<Switch>(map, "ShowAlarmSwitch").IsToggled = false);
            // Turning alarms off as well switches locations back on.
            Assert.True(Named<Switch>(map, "ShowLocationSwitch").IsToggled);
            // The circle count is only bounded below here.
            await Until(() => gmap.Circles.Count >= 2 && gmap.Pins.Count == 3);

            // Circles[0] is the big radius. Its list is empty and shows the empty label.
            await UserTap(() => gmap.Circles[0].SendTap());
            var far = await AppFixture.Shown<LocationInColoredAreaPage>();
            Assert.Equal(LocationInColoredAreaPageType.BIG_RADIUS, far.Type);
            Assert.True(Named<Label>(far, "EmptyLabel").IsVisible);
        }

        private static async Task<LocationsDetailPage> Detail(LocationsPage page, string name)
        {
            // Waits for the list, selects the one location with this name and returns its detail
            // page.
            var list = await Listed(page);
            await Select(Named<ListView>(page, "LocationsListView"), list.LocationList.Single(l => l.core.name == name));
            return await AppFixture.Shown<LocationsDetailPage>();
        }

        // J31
        [Fact]
        public async Task ALocationShowsItsContactsMapAndEquipment()
        {
            var detail = await Detail(await Locations(), "Bar Duomo");

            // The address label and the map URL come from the location's stored address and
            // position.
            Assert.Equal("Piazza del Duomo 1, 20122 Milano MI, Italy", Named<Label>(detail, "AddressLabel").Text);
            Assert.Contains("center=45.4642,9.19", detail.ViewModel.MapSource);
            var equipment = (EquipmentWithNewsByLocation)Named<ContentView>(detail, "EquipmentContainer").Content;
            var cards = Named<StackLayout>(equipment, "EquipmentsContainer");
            // Waits for the two equipment cards to load.
            await Until(() => cards.Children.Count == 2);

            // The navigate button passes the location's position to Xamarin.Essentials Map, whose
            // LastRequest records it.
            await Click(Named<Button>(detail, "NavigateButton"));
            await Until(() => Xamarin.Essentials.Map.LastRequest?.Location.Latitude == 45.4642);
            Assert.Equal(9.19, Xamarin.Essentials.Map.LastRequest.Location.Longitude);
        }

        // J91
        [Fact]
        public async Task TheEquipmentOfALocationShowTheirNewsAndOpen()
        {
            var detail = await Detail(await Locations(), "Bar Duomo");
            var equipment = (EquipmentWithNewsByLocation)Named<ContentView>(detail, "EquipmentContainer").Content;
            var cards = Named<StackLayout>(equipment, "EquipmentsContainer");
            await Until(() => cards.Children.Count == 2);

            // Card finds the card whose bound equipment has this name; Single throws if none or
            // two match.
            EquipmentWithNewsTmp Card(string name) => cards.Children.Cast<EquipmentWithNewsTmp>()
                .Single(c => ((Models.Api.EquipmentModels.EquipmentWithNews)c.BindingContext).equipment.core.name == name);
            // News reads the news part of that card's binding.
            Models.Api.EquipmentModels.EquipmentNews News(string name) => ((Models.Api.EquipmentModels.EquipmentWithNews)Card(name).BindingContext).equipmentNews;
            // Its open alarms and the temperatures its device last sent.
            Assert.Equal(2, News("Beer tap Duomo").alarms.Count);
            var temperatures = Named<StackLayout>(Card("Beer tap Duomo"), "DiagnosticsContainer");
            // Two temperature views, none showing "NA", so the device's last values are present.
            Assert.Equal(2, temperatures.Children.Count);
            Assert.DoesNotContain(AppFixture.Find<Label>(temperatures), l => l.Text == "NA");
            Assert.Empty(News("Fridge Duomo 2").alarms);
            // With no alarms, the temperature scroll view is hidden.
            Assert.False(Named<ScrollView>(Card("Fridge Duomo 2"), "TempsScrollView").IsVisible);

            // Tapping the card opens the equipment page, which OpensEquipment then leaves.
            await Tap(Card("Fridge Duomo 2"));
            await OpensEquipment();
        }

        [Fact]
        public async Task ALocationWithoutEquipmentSaysSo() => await Restoring(async () =>
        {
            // Freezer Navigli taken away from Hotel Navigli.
            Store.Update(Store.EquipmentInstallations, "50000000-0000-4000-8000-000000000005", i => i["removalDate"] = "2026-01-02T10:00:00+01:00");
            var page = await Locations();
            await Listed(page);
            await Filters(page);
            var filtersPage = (LocationsFiltersPage)Screen.CurrentPage;
            await UserTap(() =>
            {
                // The device filter is cleared because the hotel has no device; the search text
                // narrows the list to it.
                Named<CheckBox>(filtersPage, "DevFilterCheckBox").IsChecked = false;
                Named<SearchBar>(filtersPage, "SearchBarF").Text = "navigli";
                filtersPage.OnApplyButtonClicked(null, EventArgs.Empty);
            });
            await AppFixture.Shown<LocationsPage>();
            // Exactly one location matches.
            await Until(() => !page.ViewModel.IsRefreshing && page.ViewModel.LocationsNumber == 1);

            var detail = await Detail(page, "Hotel Navigli");
            // The equipment section's view model reports NoEquipment along with its message.
            var equipment = (EquipmentViewModel)Named<ContentView>(detail, "EquipmentContainer").Content.BindingContext;
            await Until(() => equipment.NoEquipment);
            Assert.Equal("No equipment", equipment.Error);
        }, Store.EquipmentInstallations);

        /// <summary>
        /// Passes the names of the collections the test body changes, together with the body, to
        /// the fixture's Keeping.
        /// </summary>
        private Task Restoring(Func<Task> test, params string[] collections) => _app.Keeping(collections, test);

        /// <summary>Opens the contacts form of the location named name, from the list.</summary>
        private async Task<(LocationViewModel Form, LocationsDetailPage Detail, LocationContactsPage Page)> Contacts(string name)
        {
            // Opens the detail and clicks Edit. The detail's view model is returned as the form,
            // since it also backs the contacts page.
            var detail = await Detail(await Locations(), name);
            await Click(Named<Button>(detail, "EditButton"));
            return (detail.ViewModel, detail, await AppFixture.Shown<LocationContactsPage>());
        }

        /// <summary>Edits the form as change says and taps Save.</summary>
        private static Task Save(LocationContactsPage page, LocationViewModel form, Action change) => UserTap(() =>
        {
            // Errors from an earlier Save are cleared first, so each check sees only this save's
            // errors.
            form.ClearErrors();
            change();
            // Save is clicked in the same main-thread step as the edits.
            Named<Button>(page, "SaveButton").SendClicked();
        });

        // J32
        [Fact]
        public async Task EditedContactsAreKeptOnTheServer() => await Restoring(async () =>
        {
            var (form, detail, contacts) = await Contacts("Minimarket Brera");
            // The stored phone is shown without a prefix.
            Assert.Equal("028800102", form.LocationPhone);

            // The registered position becomes the phone's (Milan's centre).
            await Click(Named<Button>(contacts, "MyPositionButton"));
            // Saves a new e-mail and phone, together with the phone's position set just before.
            await Save(contacts, form, () =>
            {
                form.LocationEmail = "orders@brera.example";
                form.LocationPhone = "028800999";
            });
            // A successful save returns to the detail page.
            await AppFixture.Shown<LocationsDetailPage>();

            var core = Store.Find(Store.Locations, Brera)["core"];
            Assert.Equal("orders@brera.example", (string)core["email"]);
            // The phone is stored with +39 added: 028800999 becomes +39028800999.
            Assert.Equal("+39028800999", (string)core["phoneNumber"]);
            // The stored latitude is the phone's, 45.4642, taken from MyPositionButton.
            Assert.Equal(45.4642, (double)core["geoPosition"]["latitude"]);
            // The detail shows the new e-mail at once.
            Assert.Equal("orders@brera.example", Named<Label>(detail, "EmailLabel").Text);
        }, Store.Locations);

        [Fact]
        public async Task ContactsThatCannotBeSavedSayWhy() => await Restoring(async () =>
        {
            var (form, _, contacts) = await Contacts("Minimarket Brera");

            // Each invalid field gets its own message. Fields are checked one at a time, each
            // fixed before the next is broken.
            await Save(contacts, form, () => form.LocationEmail = "not an e-mail");
            Assert.Equal("Enter an e-mail address like name@example.com", form.LocationEmailError);

            await Save(contacts, form, () =>
            {
                form.LocationEmail = "shop@brera.example";
                // The space breaks the digits-only rule.
                form.LocationPhone = "02 880";
            });
            Assert.Equal("It must contain only digits", form.LocationPhoneError);

            // The back-end cannot place this address.
            await Save(contacts, form, () =>
            {
                form.LocationPhone = "028800102";
                // An address the back end can't place.
                form.LocationAddress.fullAddress = "?";
            });
            // The address error comes only after the server answers, hence the wait.
            await Until(() => form.HasLocationAddressError);
            Assert.Equal("Unable to find the address", form.LocationAddressError);
            // The form stays open, and the stored address is unchanged.
            Assert.IsType<LocationContactsPage>(Screen.CurrentPage);
            Assert.Equal("Via Brera 12, 20121 Milano MI, Italy", (string)Store.Find(Store.Locations, Brera)["core"]["address"]["fullAddress"]);
        }, Store.Locations);

        // J34
        [Fact]
        public async Task APhotoTakenFarFromTheLocationCanMoveItHere() => await Restoring(async () =>
        {
            // 1.5 km from Bar Duomo, where Fridge Duomo 2 (no device) stands.
            Environment.SetEnvironmentVariable("ESSENTIALS_POSITION", "45.4750,9.2000");
            // Any valid PNG will do as the photo, so the QR writer makes one.
            var photo = Path.Combine(Path.GetTempPath(), "telneria-photo-" + Guid.NewGuid().ToString("N") + ".png");
            WriteQrCode(photo, "photo");
            try
            {
                // The equipment is opened through the search by its code.
                var equipment = await Searched("C-1004");
                // NextFile is the file the next media pick returns.
                Xamarin.Essentials.MediaPicker.NextFile = photo;
                await Click(Named<Button>(Named<EquipmentDataTab>(equipment, "DataPage"), "AddPhotoButton"));
                // A photo taken far from its location raises this popup.
                await Until(() => Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.LastOrDefault() is AnomalousLocationDialog);
                var dialog = (AnomalousLocationDialog)Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Last();
                // EventHandler1 is the dialog handler this test invokes to move the location.
                await UserTap(() => dialog.EventHandler1(null, EventArgs.Empty));

                // The location takes the phone's position, 45.4750 and 9.2000, and the photo is
                // stored as one media item.
                await Until(() => (double)Store.Find(Store.Locations, BarDuomo)["core"]["geoPosition"]["latitude"] == 45.475);
                Assert.Equal(9.2, (double)Store.Find(Store.Locations, BarDuomo)["core"]["geoPosition"]["longitude"]);
                await Until(() => Store.All(Store.Media).Count == 1);
            }
            finally
            {
                // Unset in finally, so later tests use the default position.
                Environment.SetEnvironmentVariable("ESSENTIALS_POSITION", null);
                File.Delete(photo);
            }
        }, Store.Locations, Store.Media);

        /// <summary>Opens from the search the equipment whose code is code.</summary>
        private async Task<EquipmentTabbedPage> Searched(string code)
        {
            // Searches by code and opens the single match.
            await PanelButton(await Radar(), 0);
            var search = await AppFixture.Shown<AllEquipmentPage>();
            var found = (AllEquipmentViewModel)search.BindingContext;
            await AppFixture.OnMain(() => Named<SearchBar>(search, "SearchBar").Text = code);
            await Until(() => !found.IsRefreshing && found.EquipmentsAndDevicesList.Count == 1);
            await Select(Named<ListView>(search, "EquipmentsAndDevicesListView"), found.EquipmentsAndDevicesList[0]);
            var equipment = await AppFixture.Shown<EquipmentTabbedPage>();
            // Returns only once the equipment has loaded.
            await Until(() => equipment.GetEquipment() != null);
            return equipment;
        }

        // J33
        [Fact]
        public async Task ADeletedLocationLeavesTheServerAndTheList() => await Restoring(async () =>
        {
            var page = await Locations();
            var detail = await Detail(page, "Minimarket Brera");

            // The first confirmation is answered no, so the location stays.
            Screen.NextAnswers.Enqueue(false);
            await Click(Named<Button>(detail, "DeleteButton"));
            Assert.NotNull(Store.Find(Store.Locations, Brera));

            // The second click has no queued answer. The location is deleted and the app returns
            // to the list.
            await Click(Named<Button>(detail, "DeleteButton"));
            await AppFixture.Shown<LocationsPage>();
            Assert.Null(Store.Find(Store.Locations, Brera));
            // The list no longer shows it either.
            Assert.DoesNotContain(page.ViewModel.LocationList, l => l.core.name == "Minimarket Brera");
        }, Store.Locations, Store.Plants, Store.EquipmentInstallations);

        [Fact]
        public async Task ALocationTheServerCannotDeleteStaysShownWithAnError() => await Restoring(async () =>
        {
            var detail = await Detail(await Locations(), "Minimarket Brera");
            // Someone else deleted it meanwhile.
            Store.Remove(Store.Locations, Brera);

            // The delete now fails on the server.
            await Click(Named<Button>(detail, "DeleteButton"));
            await Until(() => detail.ViewModel.HasError);
            // The error label reads "Error" and the detail page stays open.
            Assert.Equal("Error", Named<Label>(detail, "ErrorLabel").Text);
            Assert.IsType<LocationsDetailPage>(Screen.CurrentPage);
        }, Store.Locations);

        /// <summary>The productivity page from the menu, once its filters have their choices.</summary>
        private async Task<(ProductivityPage, ProductivityViewModel, ProductivityFilters, ProductivityFilterViewModel)> Productivity()
        {
            // Opens the productivity page from the menu and returns its filter panel, the panel's
            // form and the page's view model.
            var page = (ProductivityPage)await Open("Productivity");
            var panel = Named<ProductivityFilters>(page, "FilterPanel");
            var form = (ProductivityFilterViewModel)panel.BindingContext;
            // Waits for the model choices to load.
            await Until(() => form.EquipmentModels.Count > 0);
            return (page, (ProductivityViewModel)page.BindingContext, panel, form);
        }

        /// <summary>
        /// Fills the productivity filters (refrigerators, sold by the piece, within 4 km), changes
        /// what change says and taps Search.
        /// </summary>
        private static async Task Search(ProductivityFilters panel, ProductivityFilterViewModel form, Action change)
        {
            await UserTap(() =>
            {
                // Picks the first model sold by the piece; FindIndex gives -1 when there is none.
                form.EquipmentModelIndex = form.EquipmentModels.FindIndex(m => m.saleUnitOfMeasure == "PIECE");
                // 2 / 48.0 ≈ 0.0417. With this value the page reports "Within 4 km of you".
                form.RadiusValue = 2 / 48.0;
                change();
                // Search is the last button in the panel.
                AppFixture.Find<Button>(panel).Last().SendClicked();
            });
        }

        // J35
        [Fact]
        public async Task ProductivityRanksTheLocationsAroundBySales()
        {
            var (page, model, panel, form) = await Productivity();

            // An empty change keeps the filled defaults.
            await Search(panel, form, () => { });
            await Until(() => model.IsSuccess);

            // The current week, today included (on a Monday, today alone): the most sold first.
            Assert.True(model.HasLocations);
            // Sorted by name here; the ranking by sales is checked on the next line.
            Assert.Equal(new[] { "Bar Duomo", "Minimarket Brera" }, model.ListItems.Select(i => i.Location.core.name).OrderBy(n => n));
            // The displayed order must equal the order by total, descending.
            Assert.Equal(model.ListItems.OrderByDescending(i => i.Location.sales.total), model.ListItems);
            // One pin per ranked location.
            Assert.Equal(2, Named<Map>(page, "GMap").Pins.Count);

            Assert.Equal("Within 4 km of you", Named<Label>(page, "NearbyLabel").Text);
            var brera = model.ListItems.ToList().FindIndex(i => i.Location.core.name == "Minimarket Brera");
            // The row's view is reached through the list's TemplatedItems at that location's
            // index.
            var item = (ProductivityListItem)((ViewCell)((ITemplatedItemsView<Cell>)AppFixture.Find<ListView>(page).Single()).TemplatedItems[brera]).View;
            Assert.Equal("1 equipment here now", Named<Label>(item, "EquipmentNumberLabel").Text);
            // RaiseTapped on the row's gesture layout opens the location's detail.
            await UserTap(() => Named<MR.Gestures.StackLayout>(item, "AnimatedLayout").RaiseTapped());
            var detail = await AppFixture.Shown<LocationsDetailPage>();
            Assert.Equal("Minimarket Brera", detail.ViewModel.Location.core.name);
            await Back();
            await AppFixture.Shown<ProductivityPage>();

            // Only the locations ranked above 5 of 5: none; the rows shown before are let go of.
            await Search(panel, form, () => form.LimitPickerSelectedIndex = 5);
            // The success flag comes with an empty result.
            await Until(() => model.IsSuccess);
            Assert.False(model.HasLocations);
            Assert.Empty(model.ListItems);
            // No unhandled exception with ProductivityListItem in its stack trace may appear while
            // the earlier rows are released.
            Assert.DoesNotContain(Android.App.AndroidHost.UnhandledExceptions.ToList(), e => e.StackTrace?.Contains(nameof(ProductivityListItem)) == true);
        }

        [Fact]
        public async Task ProductivityRanksByHowFastTheEquipmentIsEmptied()
        {
            var (_, model, panel, form) = await Productivity();

            await Search(panel, form, () =>
            {
                // Clearing the sales choice ranks by how fast the equipment is emptied.
                form.SalesRadioChecked = false;
                // Taps the chip of the last-30-days period.
                Named<SfChipGroup>(panel, "ChipGroup").TapChip(form.PeriodsChips.Single(c => c.Period == ProductivityFilterEventArgs.Periods.LAST_30_DAYS));
            });
            await Until(() => model.IsSuccess);

            // The period tapped is shown and searched.
            var from = DateTime.Today.AddDays(-30).ToString("yyyy-MM-dd");
            // The panel shows the period as "start - end", from 30 days ago to today in
            // yyyy-MM-dd.
            Assert.Contains($"{from} - {DateTime.Today:yyyy-MM-dd}", AppFixture.Texts(panel));
            // The last locations filter the server received carries the same start date.
            Assert.Equal(from, Store.Where(Store.Filters, f => Store.Str(f, "_kind") == "locations").Last()["rank"]!["startPeriod"]!.ToString());

            // Units a day: Minimarket Brera's fridge sells about 25.
            Assert.Equal(new[] { "Minimarket Brera", "Bar Duomo" }, model.ListItems.Select(i => i.Location.core.name));
            // The top value is units per day, checked only within 15 to 45.
            Assert.InRange(model.ListItems[0].Location.sales.total, 15, 45);
        }
    }
}
