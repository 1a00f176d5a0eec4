/*
 * Runs the Bluetooth library's jobs end to end against simulated boards. Each test connects
 * through the shared BleManager.Instance singleton, runs one job on the BleDevice it gets back,
 * and checks the answer against both the result and the simulated Board's own state: its Received
 * request codes, modes, uploads and log. The Board fault switches (Mute, CorruptAnswers,
 * CorruptLogHash, BusyUntil) let a test provoke missing, garbled, refused or busy answers.
 * DisposeAsync disconnects, stops scanning and clears those switches after each test, so the next
 * test starts from an idle manager. TestFiles builds files signed with the key the boards accept,
 * and SyncProgress keeps upload progress in order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Bluetooth;
using Bluetooth.dataModel;
using Bluetooth.dataModel.Slave;
using Bluetooth.exception;
using Bluetooth.utils;
using Plugin.BLE;
using Plugin.BLE.Simulation;
using Xunit;
using Xunit.Abstractions;

namespace Telneria.Tests
{
    /// <summary>
    /// Tests in this collection don't run in parallel with other collections. They all share the
    /// one BleManager instance and the same simulated peripherals, so two tests connecting at once
    /// would see each other's ConnectedDevice and Received codes.
    /// </summary>
    [CollectionDefinition("Ble", DisableParallelization = true)]
    public class BleCollection
    {
    }


    /// <summary>
    /// The BLE library's jobs, run as the app runs them: through BleManager.Instance and BleDevice,
    /// against the simulated boards of stubs/Plugin.BLE.
    /// </summary>
    [Collection("Ble")]
    public class BleJobTests : IAsyncLifetime
    {
        /// <summary>
        /// Ids of the three simulated boards, matched against Board.BoardId by BoardOf and
        /// Peripheral. 123456 is 0x0001E240, which is why ReadsDeviceInfo expects the board id "00
        /// 01 e2 40" and a Wi-Fi MAC ending in e2:40.
        /// </summary>
        private const uint TIO_BOARD = 123456;
        private const uint ESIO_BOARD = 123457;
        private const uint LEGACY_BOARD = 123458;

        /// <summary>
        /// xUnit creates a new class instance for each test, so each test gets its own 90-second
        /// budget. The token goes to every job, so a hung exchange ends in cancellation rather than
        /// blocking the run.
        /// </summary>
        private readonly CancellationTokenSource _cts = new CancellationTokenSource(TimeSpan.FromSeconds(90));
        private static BleManager Manager => BleManager.Instance;

        /// <summary>
        /// Single throws when no peripheral, or more than one, carries the id, so a wrong constant
        /// fails at once.
        /// </summary>
        private static Board BoardOf(uint id) =>
            CrossBluetoothLE.Simulated.Peripherals.Single(p => p.Board.BoardId == id).Board;

        private static SimulatedPeripheral Peripheral(uint id) =>
            CrossBluetoothLE.Simulated.Peripherals.Single(p => p.Board.BoardId == id);

        /// <summary>
        /// Returns the board already connected. Tests that need a second board disconnect the first
        /// beforehand, since the manager holds a single ConnectedDevice.
        /// </summary>
        private Task<BleDevice> Connect(uint id) => Manager.ConnectTo(id, _cts.Token);

        public Task InitializeAsync() => Task.CompletedTask;

        /// <summary>
        /// Runs after each test. The link is closed and the scan stopped before the boards are
        /// reset. Received codes, InRange and stored uploads are left as they are, which is why
        /// tests count codes after a snapshot or with TakeLast.
        /// </summary>
        public async Task DisposeAsync()
        {
            // Null when the test never connected or has already disconnected.
            if (Manager.ConnectedDevice != null)
                await Manager.ConnectedDevice.Disconnect();
            await Manager.StopScan();
            foreach (var peripheral in CrossBluetoothLE.Simulated.Peripherals)
            {
                // Only these four fault switches are reset; a test that changes anything else on a
                // board must undo it itself.
                peripheral.Board.Mute = false;
                peripheral.Board.CorruptLogHash = false;
                peripheral.Board.CorruptAnswers = 0;
                peripheral.Board.BusyUntil = DateTime.MinValue;
            }
        }

        // L01
        [Fact]
        public async Task BluetoothStateIsKnownAndFollowsTheAdapter()
        {
            // The simulated adapter starts switched on.
            Assert.True(Manager.IsOn);
            var states = new List<bool>();
            // Records every BleEnabled notification. The expected sequence of exactly false then
            // true also shows that subscribing emits no initial value.
            using var subscription = Manager.BleEnabled.Subscribe(states.Add);

            // IsOn follows the switch at once, while the notification for switching back on
            // arrives asynchronously.
            CrossBluetoothLE.Simulated.Switch(false);
            Assert.False(Manager.IsOn);
            CrossBluetoothLE.Simulated.Switch(true);

            // Polls for at most 250 × 20 ms = 5 s for the true notification instead of sleeping a
            // fixed time.
            for (var i = 0; i < 250 && !states.Contains(true); i++)
                await Task.Delay(20);
            Assert.Equal(new[] { false, true }, states);
            Assert.True(Manager.IsOn);
        }

        // L02
        [Fact]
        public async Task ScanReportsEveryBoardAround()
        {
            // Scan yields a stream of snapshots; the test waits for the first one in which all
            // three boards appear, or for cancellation.
            var scans = await Manager.Scan(BleScanConfig.FAST);
            var scan = await scans.FirstAsync(s => s.Found.Length == 3).ToTask(_cts.Token);

            Assert.True(Manager.ScanEnabled);
            Assert.Equal(new uint[] { TIO_BOARD, ESIO_BOARD, LEGACY_BOARD },
                scan.Found.Select(d => d.IdDevice).OrderBy(id => id));
            // Devices holds every board seen so far, here the same three.
            Assert.Equal(3, Manager.Devices.Length);
            Assert.StartsWith("Vb1-", scan.Found[0].Name);

            await Manager.StopScan();
            Assert.False(Manager.ScanEnabled);
        }

        // L03, L04
        [Fact]
        public async Task ConnectsObservesAndDisconnects()
        {
            // ScanForDevice scans until the board with this id appears and returns its device, not
            // yet connected.
            var found = await Manager.ScanForDevice(ESIO_BOARD, _cts.Token);
            Assert.Equal(ESIO_BOARD, found.IdDevice);

            var statuses = new List<BleConnectionStatus>();
            // The expected sequence starts with DISCONNECTED before ConnectAsync runs, so the
            // handler reports its current status on subscription.
            using var subscription = found.ConnectionHandler.Subscribe(c => statuses.Add(c.Status));
            await found.ConnectAsync(_cts.Token);

            Assert.True(found.IsConnected());
            Assert.Same(found, Manager.ConnectedDevice);

            // Disconnect also clears the manager's ConnectedDevice.
            await found.Disconnect();
            Assert.True(found.IsDisconnected());
            Assert.Null(Manager.ConnectedDevice);
            Assert.Equal(new[]
            {
                BleConnectionStatus.DISCONNECTED, BleConnectionStatus.CONNECTING, BleConnectionStatus.CONNECTED,
                BleConnectionStatus.DISCONNECTING, BleConnectionStatus.DISCONNECTED
            }, statuses);
        }

        // L05
        [Fact]
        public async Task ReadsDeviceInfo()
        {
            var device = await Connect(TIO_BOARD);
            var info = await device.GetInfo(_cts.Token);

            // Fixed values of the TIO board, except the build, which is read back from the
            // simulated Board itself.
            Assert.Equal("SC4", info.FirmwareType);
            Assert.Equal(BoardOf(TIO_BOARD).FirmwareBuild, info.FirmwareBuild);
            Assert.Equal("00 01 e2 40", info.BoardId);
            Assert.Equal("a4:cf:12:00:e2:40", info.WifiMac);
        }

        // L06
        [Fact]
        public async Task ReadsDiagnostics()
        {
            var device = await Connect(ESIO_BOARD);
            var diagnostics = await device.GetDiagnostics(_cts.Token);

            // Values of the ESIO board; the first reading may lie within ±4 of its expected value.
            Assert.Equal(64, diagnostics.BatteryLevel);
            Assert.Equal(4, diagnostics.DiagnosticList.Count);
            Assert.InRange(diagnostics.DiagnosticList[0], 2773 - 4, 2773 + 4);
            // The timestamp has to lie within a minute of the current UTC time.
            Assert.InRange(diagnostics.Timestamp, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1));
        }

        // L07
        [Fact]
        public async Task ReadsActiveAlarms()
        {
            var device = await Connect(TIO_BOARD);
            var alarms = await device.GetAlarms(_cts.Token);

            // Alarms keep the board's order. The first carries number 1, the second has a null
            // number and a later timestamp.
            Assert.Equal(new[] { "101", "205" }, alarms.AlarmList.Select(a => a.AlarmCode));
            Assert.Equal(1, alarms.AlarmList[0].Number);
            Assert.Null(alarms.AlarmList[1].Number);
            Assert.True(alarms.AlarmList[0].Timestamp < alarms.AlarmList[1].Timestamp);
        }

        // L08
        [Fact]
        public async Task ReadsTheThermostatSlave()
        {
            var device = await Connect(LEGACY_BOARD);
            // Only the legacy board reports a thermostat. GetThermostat returns null for the ESIO
            // board below.
            var thermostat = Assert.IsType<Thermostat>((await device.CheckSlaves(_cts.Token)).GetThermostat());
            Assert.Equal(1, thermostat.Manufacturer);
            Assert.Equal(4, thermostat.Model);

            // The legacy board is disconnected before the ESIO board is connected.
            await device.Disconnect();
            device = await Connect(ESIO_BOARD);
            Assert.Null((await device.CheckSlaves(_cts.Token)).GetThermostat());
        }

        // L09
        [Fact]
        public async Task ReadsLastNetworkInfo()
        {
            var device = await Connect(TIO_BOARD);
            // With AUTO the board answers with its current network, a 4G cell for the TIO board.
            var info = await device.GetLastNetworkInfo(NetworkInfo.NetworkType.AUTO, _cts.Token);

            Assert.Equal(NetworkInfo.NetworkType.CELL, info.Type);
            Assert.True(info.RegistrationState);
            Assert.Equal(Cell.CellType.Cell4G, info.Cell.Type);
            Assert.Equal(-71, info.Cell.Rssi);
            Assert.Equal(NetworkInfo.TransmissionState.COM_OK, info.LastTransmissionState);
        }

        // L10
        [Fact]
        public async Task ReadsAndWritesProperties()
        {
            var device = await Connect(TIO_BOARD);
            // Each requested id names its wire type. Id 999 is unknown to the board and is left
            // out of the result rather than failing the whole read.
            var read = await device.GetProperties(new Dictionary<int, StreamUtils.DataType>
            {
                [200] = StreamUtils.DataType.UINT_16,
                [400] = StreamUtils.DataType.C_STRING,
                [999] = StreamUtils.DataType.UINT_16
            }, _cts.Token);
            // Values come back boxed as object and compare equal to an int and a string.
            Assert.Equal(60, read.Properties[200].Value);
            Assert.Equal("SC4 Beer", read.Properties[400].Value);
            Assert.False(read.Properties.ContainsKey(999));

            // SetProperties answers with the values written. Id 300 is read back separately to
            // check that a negative INT_16 survives the round trip.
            var written = await device.SetProperties(new Dictionary<int, KeyValuePair<StreamUtils.DataType, object>>
            {
                [201] = new KeyValuePair<StreamUtils.DataType, object>(StreamUtils.DataType.UINT_16, 42),
                [300] = new KeyValuePair<StreamUtils.DataType, object>(StreamUtils.DataType.INT_16, -15)
            }, _cts.Token);
            Assert.Equal(42, written.Properties[201].Value);

            var again = await device.GetProperties(new Dictionary<int, StreamUtils.DataType>
            {
                [300] = StreamUtils.DataType.INT_16
            }, _cts.Token);
            Assert.Equal(-15, again.Properties[300].Value);
        }

        // L11
        [Fact]
        public async Task ReadsAndSetsModes()
        {
            var device = await Connect(TIO_BOARD);
            // Modes maps each DeviceModeType to whether the board has it on.
            Assert.False((await device.GetModes(_cts.Token)).Modes[DeviceModes.DeviceModeType.WIFI_SCAN]);

            // Switching on passes an extra argument, 60000, that switching off leaves out.
            await device.SetMode(DeviceModes.DeviceModeType.WIFI_SCAN, true, _cts.Token, 60000);
            Assert.True((await device.GetModes(_cts.Token)).Modes[DeviceModes.DeviceModeType.WIFI_SCAN]);

            await device.SetMode(DeviceModes.DeviceModeType.WIFI_SCAN, false, _cts.Token);
            // The final state is read from the simulated board itself, not through GetModes.
            Assert.False(BoardOf(TIO_BOARD).IsModeOn(Board.Mode.WIFI_SCAN));
        }

        // L12
        [Fact]
        public async Task SetsUpWifiWithItsConnectionTest()
        {
            var device = await Connect(ESIO_BOARD);
            // Before any setup the board reports NEVER_DONE.
            Assert.Equal(WifiSettings.TestStatus.NEVER_DONE, (await device.GetWifiSetup(_cts.Token)).Status);

            // A wrong password comes back as an ERROR result carrying WRONG_PASSWORD, not as an
            // exception, so callers must inspect Status.
            var wrong = await device.WriteWifiSetupProcess(
                new WifiSettings("Shop-WiFi", "not-it", WifiSettings.IpModeType.DHCP), false, _cts.Token);
            Assert.Equal(WifiSettings.TestStatus.ERROR, wrong.Status);
            Assert.Equal(WifiSettings.ErrorType.WRONG_PASSWORD, wrong.Error);

            var settings = new WifiSettings("Shop-WiFi", "fridge-42", WifiSettings.IpModeType.DHCP);
            var result = await device.WriteWifiSetupProcess(settings, false, _cts.Token);
            Assert.Equal(WifiSettings.TestStatus.OK, result.Status);
            // The returned settings compare equal to the ones written.
            Assert.Equal(settings, result);

            // After a passing connection test the board's last network is the new Wi-Fi, with the
            // address it got by DHCP.
            var network = await device.GetLastNetworkInfo(NetworkInfo.NetworkType.AUTO, _cts.Token);
            Assert.Equal("Shop-WiFi", network.Wifi.Ssid);
            Assert.Equal("192.168.1.50", network.Wifi.Ip.Ip);
        }

        // L13
        [Fact]
        public async Task RunsTheTransmissionTest()
        {
            var device = await Connect(TIO_BOARD);
            // Snapshot of the request count, so only the codes this job sends are examined.
            var requests = BoardOf(TIO_BOARD).Received.Count;
            var info = await device.GetRealNetworkInfoProcess(_cts.Token);

            Assert.Equal(NetworkInfo.TransmissionState.COM_OK, info.LastTransmissionState);
            // The transmission test switches a mode on the board with exactly one WRITE_MODES_REQ.
            Assert.Single(BoardOf(TIO_BOARD).Received.Skip(requests), c => c == Board.Code.WRITE_MODES_REQ);
        }

        // L14
        [Fact]
        public async Task ScansNetworksOnceAndContinuously()
        {
            var device = await Connect(TIO_BOARD);
            // The one-shot cell scan of the TIO board finds two cells, the second a 2G cell.
            var cells = await device.ScanForNetworksOneShotProcess(NetworkScan.NetworkScanType.CELLS, _cts.Token);
            Assert.Equal(2, cells.Cells.Length);
            Assert.Equal(Cell.CellType.Cell2G, cells.Cells[1].Type);

            // The continuous scan is a stream. FirstAsync takes its first result and then
            // unsubscribes, which is what the wait below relies on.
            var wifis = await device.ScanForNetworksProcess(NetworkScan.NetworkScanType.WIFI)
                .FirstAsync().ToTask(_cts.Token);
            Assert.Equal("Bar-Guest", Assert.Single(wifis.Wifis).Ssid);

            // Unsubscribing switches the scan off on the board.
            await Task.Delay(500);
            Assert.False(BoardOf(TIO_BOARD).IsModeOn(Board.Mode.WIFI_SCAN));
        }

        // L15
        [Fact]
        public async Task UploadsASignedFileWithProgress()
        {
            // A 5000-byte file and its signature.
            var file = TestFiles.Firmware(5000, out var signature);
            var device = await Connect(TIO_BOARD);
            var progress = new List<int>();

            // Unlike Progress<T>, which posts each report as a callback, SyncProgress calls the
            // list at once on the reporting thread, so no report arrives late or out of order.
            await device.Upload(FileTransfer.UploadType.THERMOSTAT_CONFIG,
                new FileTransfer(file, HashUtils.SignatureType.SECP256R1_SHA256, signature),
                new SyncProgress<int>(progress.Add), _cts.Token);

            // The board's stored bytes for this upload type must equal the file byte for byte.
            Assert.Equal(File.ReadAllBytes(file.FullName), BoardOf(TIO_BOARD).Uploaded((byte)FileTransfer.UploadType.THERMOSTAT_CONFIG));
            // Progress starts at 0, ends at 100 and never goes down.
            Assert.Equal(0, progress.First());
            Assert.Equal(100, progress.Last());
            Assert.Equal(progress.OrderBy(p => p), progress);
        }

        // L16
        [Fact]
        public async Task DownloadsTheDeviceLog()
        {
            var device = await Connect(TIO_BOARD);
            // Without a target file the log is returned in memory in RawPacket.
            var log = await device.Download(FileTransfer.DownloadType.WithHeaderToRemove, token: _cts.Token);

            Assert.Equal(BoardOf(TIO_BOARD).Log, log.RawPacket);
            Assert.Equal(HashUtils.HashType.SHA256, log.FileHashType);
            // FileHash is the base64 SHA-256 of the raw log with padding removed. The 32 hash
            // bytes encode to 44 characters ending in one '=', so 43 remain.
            Assert.Equal(Convert.ToBase64String(SHA256.HashData(log.RawPacket)).TrimEnd('='), log.FileHash);
            Assert.Equal(HashUtils.SignatureType.SECP256R1_SHA256, log.SignatureType);

            // GetTempFileName creates an empty file, which the second download fills with the same
            // log.
            var file = new FileInfo(Path.GetTempFileName());
            await device.Download(FileTransfer.DownloadType.WithHeaderToRemove, file, token: _cts.Token);
            Assert.Equal(BoardOf(TIO_BOARD).Log, File.ReadAllBytes(file.FullName));
        }

        // L17
        [Fact]
        public async Task DeviceRefusalsBecomeTypedFailures()
        {
            var device = await Connect(LEGACY_BOARD);
            // The legacy board refuses these requests, and each refusal surfaces as its own
            // exception type.
            await Assert.ThrowsAsync<ResourceNotFound>(() =>
                device.GetLastNetworkInfo(NetworkInfo.NetworkType.WIFI, _cts.Token));
            await Assert.ThrowsAsync<ProcessNotSupportedException>(() =>
                device.GetRealNetworkInfoProcess(_cts.Token));

            // The signature is thrown away. A FileTransfer without one fails with
            // InvalidSignature, whose Expected names the type the board needs.
            var unsigned = TestFiles.Firmware(300, out _);
            var e = await Assert.ThrowsAsync<InvalidSignature>(() => device.Upload(FileTransfer.UploadType.FwUpdate,
                new FileTransfer(unsigned, null, null), token: _cts.Token));
            Assert.Equal(HashUtils.SignatureType.SECP256R1_SHA256, e.Expected);
        }

        [Fact]
        public async Task ACorruptedAnswerIsSkippedAndTheQueryResent()
        {
            var device = await Connect(TIO_BOARD);
            // The board garbles its next answer once. The query is sent again, so the last two
            // requests received are both diagnostics requests and the result is still complete.
            BoardOf(TIO_BOARD).CorruptAnswers = 1;

            Assert.Equal(4, (await device.GetDiagnostics(_cts.Token)).DiagnosticList.Count);
            Assert.Equal(2, BoardOf(TIO_BOARD).Received.TakeLast(2).Count(c => c == Board.Code.READ_DIAGNOSTICS_REQ));
        }

        [Fact]
        public async Task AFileSignedWithAnotherKeyOrCorruptedIsRefused()
        {
            var device = await Connect(ESIO_BOARD);
            var file = TestFiles.Firmware(1000, out _);
            // A P-256 key the board doesn't know signs the same hash in the same 64-byte r‖s
            // format, so only the key differs.
            using var otherKey = ECDsa.Create(ECCurve.NamedCurves.nistP256);
            var forged = Convert.ToBase64String(otherKey.SignHash(SHA256.HashData(File.ReadAllBytes(file.FullName)),
                DSASignatureFormat.IeeeP1363FixedFieldConcatenation));
            await Assert.ThrowsAsync<InvalidSignature>(() => device.Upload(FileTransfer.UploadType.FwUpdate,
                new FileTransfer(file, HashUtils.SignatureType.SECP256R1_SHA256, forged), token: _cts.Token));

            // Signed as it was, changed after: the board's hash check at the end fails.
            var transfer = new FileTransfer(TestFiles.Firmware(1000, out var signature), HashUtils.SignatureType.SECP256R1_SHA256, signature);
            // The overwrite keeps the length, 1000 zero bytes, so only the content differs from
            // what was signed.
            File.WriteAllBytes(transfer.File.FullName, new byte[1000]);
            var corrupted = await Assert.ThrowsAsync<CorruptedMessageException>(() =>
                device.Upload(FileTransfer.UploadType.FwUpdate, transfer, token: _cts.Token));
            Assert.Contains("Hash check failed", corrupted.Message);
        }

        [Fact]
        public async Task ALostLinkDuringAProcessIsRetriedWithoutRepeatingDoneSteps()
        {
            var device = await Connect(TIO_BOARD);
            var board = BoardOf(TIO_BOARD);
            // Mode writes counted before the job starts.
            var writesBefore = board.Received.Count(c => c == Board.Code.WRITE_MODES_REQ);

            var process = device.GetRealNetworkInfoProcess(_cts.Token);
            // Waits until the job has switched the transmission test on, so the link drops after
            // that step is done.
            while (!board.IsModeOn(Board.Mode.TRANSMISSION_TEST))
                await Task.Delay(20);
            // LoseLink cuts the connection without any Disconnect call.
            CrossBluetoothLE.Simulated.SimulatedAdapter.LoseLink(Peripheral(TIO_BOARD));

            var info = await process;
            Assert.Equal(NetworkInfo.TransmissionState.COM_OK, info.LastTransmissionState);
            Assert.True(device.IsConnected());
            // Exactly one mode write more than before: after reconnecting, the process carries on
            // without writing the mode again.
            Assert.Equal(writesBefore + 1, board.Received.Count(c => c == Board.Code.WRITE_MODES_REQ));
        }

        [Fact]
        public async Task ABusyDeviceIsWaitedForAndOneExchangeRunsAtATime()
        {
            var device = await Connect(ESIO_BOARD);
            // The board answers busy for one second. GetInfo waits and asks again, which leaves
            // two READ_INFO_REQ codes as the last received.
            BoardOf(ESIO_BOARD).BusyUntil = DateTime.UtcNow.AddSeconds(1);
            Assert.Equal("SC4", (await device.GetInfo(_cts.Token)).FirmwareType);
            Assert.Equal(2, BoardOf(ESIO_BOARD).Received.TakeLast(2).Count(c => c == Board.Code.READ_INFO_REQ));

            var scan = device.ScanForNetworksOneShotProcess(NetworkScan.NetworkScanType.WIFI, _cts.Token);
            // 200 ms lets the Wi-Fi scan start its exchange before the second call.
            await Task.Delay(200);
            // A second job while one is running fails at once with "Device busy."; the scan itself
            // still completes.
            var busy = await Assert.ThrowsAsync<BleException>(() => device.GetInfo(_cts.Token));
            Assert.Equal("Device busy.", busy.Message);
            Assert.Equal(2, (await scan).Wifis.Length);
        }

        [Fact]
        public async Task AnAnswerThatNeverComesTimesOut()
        {
            var device = await Connect(ESIO_BOARD);
            // Mute drops every answer the board would send.
            BoardOf(ESIO_BOARD).Mute = true;
            var started = DateTime.UtcNow;

            // The timeout must come no sooner than 17 s and after five identical requests; these
            // bounds pin the resend count and waiting time.
            await Assert.ThrowsAsync<MessageTimeoutException>(() => device.GetDiagnostics(_cts.Token));
            Assert.True(DateTime.UtcNow - started >= TimeSpan.FromSeconds(17));
            Assert.Equal(5, BoardOf(ESIO_BOARD).Received.TakeLast(5).Count(c => c == Board.Code.READ_DIAGNOSTICS_REQ));
        }

        [Fact]
        public async Task CreditsRunOutAndAreGrantedAgain()
        {
            // The legacy board sends 20-byte packets: its log takes far more than the 64 credits
            // the app grants at first.
            var device = await Connect(LEGACY_BOARD);
            var log = await device.Download(FileTransfer.DownloadType.WithHeaderToRemove, token: _cts.Token);

            // 64 × 20 × 2 = 2560 bytes. The log is longer than two grants of 64 credits can carry,
            // so credits are granted again at least twice.
            Assert.True(BoardOf(LEGACY_BOARD).Log.Length > 64 * 20 * 2);
            Assert.Equal(BoardOf(LEGACY_BOARD).Log, log.RawPacket);
        }

        [Fact]
        public async Task ADownloadWithAWrongHashIsRefused()
        {
            var device = await Connect(TIO_BOARD);
            // The board sends a wrong hash along with its log.
            BoardOf(TIO_BOARD).CorruptLogHash = true;
            var file = new FileInfo(Path.GetTempFileName());

            var e = await Assert.ThrowsAsync<CorruptedMessageException>(() =>
                device.Download(FileTransfer.DownloadType.WithHeaderToRemove, file, token: _cts.Token));
            Assert.Contains("Download Hash check failed", e.Message);
            // The target file, created empty beforehand, is deleted when the hash check fails.
            Assert.False(File.Exists(file.FullName));
        }
    }

    /// <summary>Reports on the reporting thread, so the order of the reports is kept.</summary>
    internal class SyncProgress<T> : IProgress<T>
    {
        private readonly Action<T> _report;

        public SyncProgress(Action<T> report) => _report = report;

        /// <summary>
        /// Calls the action at once on the caller's thread; nothing is posted to a synchronization
        /// context.
        /// </summary>
        public void Report(T value) => _report(value);
    }

    /// <summary>
    /// Builds upload files signed with the key the simulated boards trust.
    /// </summary>
    internal static class TestFiles
    {
        /// <summary>The private half of the key the simulated boards trust (devices.json).</summary>
        private const string SIGNING_KEY =
            "MIGHAgEAMBMGByqGSM49AgEGCCqGSM49AwEHBG0wawIBAQQgzKC9PmLw7sBoKZ6p69ezYrA46M4h4uj23/w590tie6uhRANCAASsqAq4hllPLK6eaB3u3nCruxThKd/KRoJ0UUPACLRVBRsPWcRfa7KE0LJQ2MxNm7W30aWSM4MPkVlntVkCt60+";

        /// <summary>A file with data and runs of erased (0xFF) blocks, and its signature.</summary>
        public static FileInfo Firmware(int size, out string signature)
        {
            // Seeding Random with the size makes files of equal size identical, such as the two
            // 1000-byte files in the signature test.
            var content = new byte[size];
            new Random(size).NextBytes(content);
            // The 0xFF run starts at a quarter of the size and spans a third: for 5000 bytes, 1666
            // bytes from offset 1250, so bytes 1250 to 2915.
            Array.Fill(content, (byte)0xFF, size / 4, size / 3);
            // Each call writes a new temp file.
            var path = Path.GetTempFileName();
            File.WriteAllBytes(path, content);

            // ECDsa.Create() makes a throwaway key; ImportPkcs8PrivateKey replaces it with the
            // signing key.
            using var key = ECDsa.Create();
            key.ImportPkcs8PrivateKey(Convert.FromBase64String(SIGNING_KEY), out _);
            // The content's SHA-256 is signed in IEEE P1363 form (r then s, 64 bytes for P-256)
            // and base64-encoded, the form FileTransfer takes.
            signature = Convert.ToBase64String(key.SignHash(SHA256.HashData(content),
                DSASignatureFormat.IeeeP1363FixedFieldConcatenation));
            return new FileInfo(path);
        }
    }
}
