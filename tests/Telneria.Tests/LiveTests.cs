using System;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Android.App;
using Plugin.BLE;
using Plugin.BLE.Simulation;
using Rg.Plugins.Popup.Services;
using Telneria.Pages.Equipment;
using Telneria.Pages.Equipment.Tabs;
using Telneria.Pages.Equipment.Widget;
using Telneria.Server;
using Telneria.ViewModels;
using Xamarin.Forms;
using Xunit;
using static Telneria.Tests.AppFixture;

namespace Telneria.Tests
{
    /// <summary>Area H: the equipment over BLE, on the simulated board of its telemetry device.</summary>
    [Collection("App")]
    public class LiveTests
    {
        private const string Device123456 = "d0000000-0000-4000-8000-000000123456",
            Probe1 = "e2000000-0000-4000-8000-000000000001",
            Probe2 = "e2000000-0000-4000-8000-000000000002";

        private static readonly TimeSpan Long = TimeSpan.FromSeconds(30);

        private readonly AppFixture _app;

        public LiveTests(AppFixture app)
        {
            _app = app;
        }

        private Store Store => _app.Server.Store;

        private static SimulatedPeripheral Peripheral(uint board = 123456) =>
            CrossBluetoothLE.Simulated.Peripherals.Single(p => p.Board.BoardId == board);

        private static LiveData Live(EquipmentTabbedPage page) =>
            page.FindByName<EquipmentDataTab>("DataPage").FindByName<LiveData>("LivePage");

        /// <summary>The equipment's page once its live tab shows what the board read.</summary>
        private async Task<EquipmentTabbedPage> OpenLive(uint board = 123456)
        {
            var page = await _app.Open(board);
            await Until(() => page._viewModel.EquipmentLiveViewModel.ShowLiveData, Long);
            return page;
        }

        // J39
        [Fact]
        public async Task TheLiveTabShowsTheTemperaturesAndTheNetworkTheDeviceReads()
        {
            var page = await OpenLive();
            var live = page._viewModel.EquipmentLiveViewModel;

            Assert.Equal(EquipmentDataTab.LiveTab, page.FindByName<EquipmentDataTab>("DataPage").SelectedTab);
            await Until(() => live.Temperatures.All(t => t.Value != null) && Texts(Live(page)).Contains("-71 dBm"));
            // The board reads tenths of a kelvin: 2781 ± 4 is about 5 °C.
            Assert.Equal(new[] { "CABINET TEMPERATURE", "EVAPORATOR TEMPERATURE" }, live.Temperatures.Select(t => t.WidgetTitle));
            Assert.InRange(live.Temperatures[0].Value.Value, 4.5, 5.6);
            Assert.Contains(((TemperatureRealTimeViewModel)live.Temperatures[0]).TemperatureText, Texts(Live(page)));
            Assert.Contains("4G", Texts(Live(page)));
        }

        // J39: a lost link hides the live data until the board is back in range.
        [Fact]
        public async Task ALostLinkHidesTheLiveDataUntilTheDeviceIsBackInRange()
        {
            var page = await OpenLive();
            var live = page._viewModel.EquipmentLiveViewModel;

            Peripheral().InRange = false;
            try
            {
                CrossBluetoothLE.Simulated.SimulatedAdapter.LoseLink(Peripheral());
                await Until(() => !live.ShowLiveData);
                Assert.Equal("Searching for Beer tap Duomo...", live.GenericSearchingForText);
            }
            finally
            {
                Peripheral().InRange = true;
            }
            await Until(() => live.ShowLiveData, Long);
        }

        // J60
        [Fact]
        public async Task TheAlarmsTheDeviceRaisesAreListedNewestFirst()
        {
            var page = await OpenLive();
            var alarms = page._viewModel.EquipmentLiveViewModel.AlarmsLiveViewModel;

            await Until(() => alarms?.HasAlarm == true);
            var texts = Texts(Find<AlarmsLiveWidget>(Live(page)).Single());
            Assert.Equal("2", alarms.StatusLabel);
            Assert.True(texts.IndexOf("Door status open for a long time") < texts.IndexOf("Cabinet temperature out of range"));
        }

        // J60: an alarm the equipment's configuration does not watch is not listed.
        [Fact]
        public async Task AnAlarmTheConfigurationDoesNotWatchIsNotListed() => await _app.Keeping(new[] { Store.Configurations }, async () =>
        {
            // The door's alarm (205) is switched off on the server.
            var configuration = Store.FindBy(Store.Configurations, c => Store.Str(c, "deviceGuid") == Device123456);
            foreach (var entry in configuration["dataConfiguration"]!.AsArray())
                entry!["alarms"]!["active"]!.AsArray().Where(a => (string)a!["bleCode"] == "205").ToList().ForEach(a => entry["alarms"]!["active"]!.AsArray().Remove(a));
            Store.Replace(Store.Configurations, c => Store.Str(c, "deviceGuid") == Device123456, configuration);

            var page = await OpenLive();
            var live = page._viewModel.EquipmentLiveViewModel;
            await Until(() => live.AlarmsLiveViewModel?.HasAlarm == true);
            Assert.Equal(2, live.AlarmsLiveViewModel.BleAlarmList.Count);
            Assert.Equal("1", live.AlarmsLiveViewModel.StatusLabel);
            Assert.DoesNotContain("Door status open for a long time", Texts(Find<AlarmsLiveWidget>(Live(page)).Single()));
        });
    }
}
