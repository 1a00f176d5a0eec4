/*
 * Keeps one shared manager that scans for BLE peripherals, holds one connection at a time with
 * automatic reconnection, and runs request/response work against the connected BleDevice. Scan and
 * LoopScan fill _devices and _deviceMap and publish each result through _scanSubject. Connect and
 * OnConnectionLost pass _connectionLock to ReConnect, which releases it when it finishes. Message
 * exchanges, polled device processes and the upload and download transfers share two things: the
 * _busy flag, which allows one operation at a time, and the TokenSource property. Assigning
 * TokenSource cancels whatever scan, connection attempt or exchange was using the previous source.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using Bluetooth.dataModel;
using Bluetooth.exception;
using Bluetooth.message;
using Bluetooth.service;
using Bluetooth.utils;
using Plugin.BLE;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using ReactiveUI;
using Xamarin.Essentials;
using Debug = Bluetooth.utils.Debug;
using DeviceState = Plugin.BLE.Abstractions.DeviceState;
using Trace = Plugin.BLE.Abstractions.Trace;

namespace Bluetooth
{
    public sealed partial class BleManager : IDisposable
    {
        #region Constants

        /// <summary>
        /// Default total time for GetRealNetworkInfo when the caller passes null; inside it the
        /// mode flag is read again every NETWORK_INFO_POLLING (10 s).
        /// </summary>
        private static readonly TimeSpan NETWORK_INFO_TIMEOUT = TimeSpan.FromMinutes(10);
        private static readonly TimeSpan NETWORK_INFO_POLLING = TimeSpan.FromSeconds(10);

        /// <summary>
        /// WifiSetupInternal reads the settings again every 5 s while the status is IN_PROGRESS;
        /// the whole process, retries included, is cancelled after 4 minutes.
        /// </summary>
        private static readonly TimeSpan WIFI_SETUP_POLLING = TimeSpan.FromSeconds(5);
        private static readonly TimeSpan WIFI_SETUP_TIMEOUT = TimeSpan.FromMinutes(4);

        /// <summary>
        /// NETWORK_SCAN_TIMEOUT is sent to the device as the scan duration in milliseconds and also
        /// bounds each round of result polling; NETWORK_SCAN_LIMIT cancels the whole observable
        /// scan process after 30 minutes.
        /// </summary>
        private static readonly TimeSpan NETWORK_SCAN_TIMEOUT = TimeSpan.FromMinutes(2);
        private static readonly TimeSpan NETWORK_SCAN_LIMIT = TimeSpan.FromMinutes(30);
        private static readonly TimeSpan NETWORK_SCAN_POLLING = TimeSpan.FromSeconds(10);
        /// <summary>
        /// Total budget for ScanForNetworksOneShot, covering the mode switch, waiting and the final
        /// read.
        /// </summary>
        private static readonly TimeSpan NETWORK_SCAN_ONCE_TIMEOUT = TimeSpan.FromMinutes(2);

        /// <summary>
        /// Gap between mode reads while waiting for a scan mode flag to go back to false.
        /// </summary>
        private static readonly TimeSpan NETWORK_MODE_POLLING = TimeSpan.FromSeconds(5);

        /// <summary>
        /// Default answer timeout, send timeout and attempt count passed to SendAndReceive for
        /// ordinary messages.
        /// </summary>
        private const int ANSWER_TIMEOUT_MS = 3500;
        private const int SEND_TIMEOUT_MS = 1000;
        private const int BUSY_WAIT_MS = 8000;
        private const byte MAX_TRIES = 5;

        #endregion

        #region Variables

        /// <summary>
        /// Set by SetBusy and cleared in a finally block or a disposal action, so only one
        /// exchange, process or transfer runs at once.
        /// </summary>
        private bool _busy;
        /// <summary>
        /// Set to STEP_1 once a process has switched a device mode, so a retry after a reconnect
        /// skips that switch and only resumes waiting; reset to NONE when a process starts and
        /// ends.
        /// </summary>
        private ProcessSteps _processStep = ProcessSteps.NONE;

        #endregion

        #region ConnectConstants

        /// <summary>
        /// Limit for a single connect-and-register attempt in ReConnect; a longer attempt is
        /// reported as "Connection timeout".
        /// </summary>
        private const int CONNECTION_TIMEOUT_MS = 15 * 1000;
        /// <summary>
        /// Pause before connecting when a scan was running, taken from the existing comment in
        /// Connect.
        /// </summary>
        private const int CONNECTION_DELAY_AFTER_SCAN_MS = 150;

        /// <summary>
        /// Wait after cancelling a running scan before Scan starts a new loop with restart set.
        /// </summary>
        private const int SCAN_STOP_MS = 100;

        /// <summary>
        /// Reconnect backoff starts at 500 ms and doubles after each failure, capped at 60000 ms:
        /// 500, 1000, 2000, … 32000, then 60000 from then on.
        /// </summary>
        private const int RECONNECT_DELAY_START_MS = 500;
        private const int RECONNECT_DELAY_MAX_MS = 60000;

        #endregion

        #region ConnectVariables

        /// <summary>
        /// Volatile because the scan loop, adapter events and callers read and write it from
        /// different threads.
        /// </summary>
        private volatile bool _scanEnabled;

        /// <summary>
        /// _deviceMap keeps every BleDevice ever created, keyed by peripheral Id, so a rediscovered
        /// peripheral reuses the same object. _devices holds only the devices seen within TTL.
        /// </summary>
        private readonly Dictionary<Guid, BleDevice> _deviceMap;
        private readonly HashSet<BleDevice> _devices;

        /// <summary>
        /// Holds the latest BleScan; Devices reads its current value, and ScanHandler exposes its
        /// stream.
        /// </summary>
        private readonly BehaviorSyncSubject<BleScan> _scanSubject;

        /// <summary>
        /// The device being connected or connected; null means none. While it is set, Scan does not
        /// start the scan loop.
        /// </summary>
        private volatile BleDevice _device;

        #endregion

        #region ConnectProperties

        /// <summary>
        /// Emits true when the adapter turns on and false when it turns off or becomes
        /// unauthorized; intermediate states are filtered out.
        /// </summary>
        public readonly IObservable<bool> BleEnabled;

        private readonly IAdapter _adapter;
        private readonly IBluetoothLE _manager;

        private volatile BleScanConfig _scanConfig;

        #endregion

        #region ConnectLocks

        /// <summary>
        /// Semaphore with one slot. Connect or OnConnectionLost takes it and ReConnect releases it
        /// in its finally block. Disconnect waits for it only as a barrier until an attempt still
        /// in progress ends.
        /// </summary>
        private readonly SemaphoreSlim _connectionLock;

        /// <summary>
        /// Written only through the TokenSource property, except in the constructor, so each
        /// replacement cancels and disposes the previous source.
        /// </summary>
        private CancellationTokenSource _tokenSource;
        /// <summary>
        /// After each scan round, devices whose LastSeenOn is more than 30 s old are removed and
        /// reported as lost.
        /// </summary>
        private readonly TimeSpan TTL = TimeSpan.FromSeconds(30);
        /// <summary>
        /// Current backoff for ReConnect; reset to the start value by Connect and OnConnectionLost
        /// before each reconnect loop.
        /// </summary>
        private int _reconnectDelay = RECONNECT_DELAY_START_MS;

        #endregion

        #region Upload/Download Constants

        /// <summary>
        /// Answer timeout for an intermediate upload packet; the last packet or jump gets
        /// UPLOAD_END_TIMEOUT_MS (3 minutes) instead.
        /// </summary>
        private const int UPLOAD_PACKET_TIMEOUT_MS = 10 * 1000;

        private const int UPLOAD_END_TIMEOUT_MS = 3 * 60 * 1000;
        private const int UPLOAD_REQ_TIME = 10 * 1000;
        private const int UPLOAD_SEND_TIMEOUT = 3 * 1000;

        private const int MAX_DATA_PACKET_SIZE = 1024 * 1024; // 1 Mb

        /// <summary>
        /// Attempts per upload packet passed to SendAndReceive.
        /// </summary>
        private const byte MAX_TRIES_DATA_PACKET = 4;

        #endregion

        #region Send and receive

        /// <summary>
        /// Runs one exchange for a message. Cancellation and connection are checked before SetBusy,
        /// so a failed precondition leaves _busy untouched. The linked source becomes TokenSource,
        /// so a later scan, connection or exchange cancels this one. The message is disposed after
        /// its answer or failure.
        /// </summary>
        internal async Task<T> SendMessage<T>(BleDevice device, BleMessage<T> message,
            CancellationToken token, byte? version = null, params object[] paramsValue) where T : IBleData
        {
            token.ThrowIfCancellationRequested();
            device.AssertConnection();

            SetBusy();
            try
            {
                TokenSource = CancellationTokenSource.CreateLinkedTokenSource(token);
                using (message)
                    return await SendAndReceive(device, message, MAX_TRIES,
                        SEND_TIMEOUT_MS, ANSWER_TIMEOUT_MS, TokenSource.Token, version, paramsValue);
            }
            finally
            {
                // Cleared on success and on failure alike, otherwise every later operation would
                // fail with "Device busy.".
                _busy = false;
            }
        }

        /// <summary>
        /// Runs task until it returns a value. The timeout source bounds all attempts together. If
        /// an attempt throws while the device is disconnected and controlToken is not cancelled, it
        /// waits for the reconnection and runs task again. For example, with a 4 minute timeout and
        /// a drop after 1 minute, the retry has the remaining 3 minutes. Any other exception ends
        /// the process.
        /// </summary>
        private async Task<T> PersistentProcess<T>(BleDevice device,
            Func<BleDevice, CancellationToken, Task<T>> task, TimeSpan timeout, CancellationToken controlToken)
        {
            controlToken.ThrowIfCancellationRequested();
            device.AssertConnection();

            SetBusy();
            try
            {
                using (var processTokenSource =
                    CancellationTokenSource.CreateLinkedTokenSource(controlToken))
                {
                    processTokenSource.CancelAfter(timeout);

                    // Starting at NONE makes the first attempt run the full sequence; the inner
                    // task sets STEP_1 after switching a mode.
                    _processStep = ProcessSteps.NONE;
                    while (true)
                    {
                        var step = 0;
                        try
                        {
                            // Each attempt gets a fresh linked source; assigning it cancels the
                            // previous attempt's source.
                            TokenSource = CancellationTokenSource
                                .CreateLinkedTokenSource(processTokenSource.Token);
                            return await task(device, TokenSource.Token);
                        }
                        catch (Exception) when (!device._isConnected && !controlToken.IsCancellationRequested)
                        {
                            // Marks a connection loss; the wait happens outside the catch so the
                            // loop can run task again.
                            step = 1;
                        }
                        catch (Exception e) when (e is UnsupportedMessageCode
                                               or UnsupportedMessageVersion
                                               or IllegalnputException)
                        {
                            // Only reached while the device is still connected, because the
                            // previous filter is tested first; unsupported code, version or input
                            // becomes ProcessNotSupportedException.
                            throw new ProcessNotSupportedException("Process not supported: ", e);
                        }

                        if (step == 1)
                        {
                            // This wait observes controlToken only, not the process timeout.
                            await device.WaitForConnection(controlToken);
                        }
                    }
                }
            }
            finally
            {
                // Runs on every exit path so the next process starts from NONE and is not rejected
                // as busy.
                _processStep = ProcessSteps.NONE;
                _busy = false;
            }
        }

        /// <summary>
        /// Observable form of the retry loop above. Nothing runs until the first subscription, and
        /// Publish().RefCount() shares one run among all concurrent subscribers. Unsubscribing the
        /// last subscriber or reaching timeout cancels processTokenSource. The loop only leaves
        /// through an exception, which is forwarded as OnError, and only then is the returned
        /// disposable built.
        /// </summary>
        private IObservable<T> PersistentProcess<T>(BleDevice device,
            Func<BleDevice, IObserver<T>, CancellationToken, CompositeDisposable, Task> func,
            TimeSpan timeout)
            => Observable.Create<T>(async (observer, processToken) =>
                {
                    // Checked at subscription time, not when PersistentProcess is called.
                    device.AssertConnection();

                    SetBusy();
                    // Linked to the subscription token, so either unsubscribing or the timeout
                    // cancels every attempt.
                    var processTokenSource = CancellationTokenSource.CreateLinkedTokenSource(processToken);
                    processTokenSource.CancelAfter(timeout);

                    // Shared with func, which adds its own cleanup actions; this first entry
                    // cancels and disposes the process source when the subscription is disposed.
                    var disposable = new CompositeDisposable
                    {
                        () =>
                        {
                            processTokenSource.Cancel();
                            processTokenSource.Dispose();
                        }
                    };

                    _processStep = ProcessSteps.NONE;
                    try
                    {
                        while (true)
                        {
                            var step = 0;
                            try
                            {
                                TokenSource = CancellationTokenSource
                                    .CreateLinkedTokenSource(processTokenSource.Token);
                                await func(device, observer, TokenSource.Token, disposable);
                            }
                            catch (Exception) when (!device._isConnected && !processTokenSource.IsCancellationRequested)
                            {
                                // Marks a connection loss that happened while the process was
                                // still live; the device is then awaited and func runs again.
                                step = 1;
                            }

                            if (step == 1)
                            {
                                // Unlike the Task form, this wait observes the process token, so
                                // the timeout or unsubscribing also ends the wait.
                                await device.WaitForConnection(processTokenSource.Token);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Every exit from the loop lands here, cancellation included; unsupported
                        // code, version or input is wrapped in ProcessNotSupportedException.
                        observer.OnError(e is UnsupportedMessageCode
                                             or UnsupportedMessageVersion
                                             or IllegalnputException
                            ? new ProcessNotSupportedException("Process not supported: ", e)
                            : e);
                    }

                    // Added only after the loop has ended, so _busy and _processStep are reset
                    // when the subscription is disposed.
                    disposable.Add(() =>
                    {
                        _processStep = ProcessSteps.NONE;
                        _busy = false;
                    });

                    return disposable;
                })
                .Publish()
                .RefCount();

        /// <summary>
        /// Writes the query bytes without waiting for any answer.
        /// </summary>
        private static Task Send(BleDevice device, BleMessage message, CancellationToken token)
            => device.Write(message.GetQueryMessage(), token);

        /// <summary>
        /// Throws BleException while another operation holds the flag; each caller clears it in its
        /// own finally block or disposal action.
        /// </summary>
        private void SetBusy()
        {
            if (_busy)
            {
                throw new BleException("Device busy.");
            }

            _busy = true;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Runs the process on the thread pool; a token that is already cancelled stops Task.Run
        /// from starting it at all.
        /// </summary>
        internal Task<NetworkInfo> GetRealNetworkInfo(BleDevice device, TimeSpan? timeout, CancellationToken token)
            => Task.Run(() => PersistentProcess(device, GetRealNetworkInfoInternal,
                timeout ?? NETWORK_INFO_TIMEOUT, token), token);

        internal Task<WifiSettings> WifiSetup(BleDevice device, WifiSettings settings, bool force,
            CancellationToken token)
            => Task.Run(
                () => PersistentProcess(device,
                    (d, t) => WifiSetupInternal(d, t, settings, force),
                    WIFI_SETUP_TIMEOUT, token),
                token);

        internal Task<NetworkScan> ScanForNetworksOneShot(BleDevice device, NetworkScan.NetworkScanType type,
            CancellationToken token)
            => Task.Run(
                () => PersistentProcess(device, (d, t) => ScanForNetworksOneShotInternal(d, t, type),
                    NETWORK_SCAN_ONCE_TIMEOUT, token),
                token);

        /// <summary>
        /// Cold until subscribed; each NetworkScan read during the scan rounds is emitted to the
        /// subscribers.
        /// </summary>
        internal IObservable<NetworkScan> ScanForNetworks(BleDevice device, NetworkScan.NetworkScanType type)
            => PersistentProcess<NetworkScan>(
                device,
                (d, o, t, c) => ScanForNetworksInternal(d, o, t, c, type),
                NETWORK_SCAN_LIMIT);

        /// <summary>
        /// Reads the settings every 5 s, ignoring timeouts, until the status is no longer
        /// IN_PROGRESS. When the result equals wifiSettings nothing is written. Otherwise it writes
        /// the new settings. With force it then does one read and returns that answer at once.
        /// Without force it polls every 5 s until the test status is no longer IN_PROGRESS.
        /// </summary>
        private async Task<WifiSettings> WifiSetupInternal(BleDevice device, CancellationToken token,
            WifiSettings wifiSettings, bool force)
        {
            using var readSetupMessage = new WifiSetupMessage(device);
            // Catch turns an answer timeout into an empty sequence, so RepeatAfterDelay tries
            // again; any other error ends the wait.
            var result = await Observable.
                    FromAsync(t =>
                        SendAndReceive(device, readSetupMessage, MAX_TRIES,
                            SEND_TIMEOUT_MS, ANSWER_TIMEOUT_MS, t, null, false))
                .Catch((MessageTimeoutException _) => Observable.Empty<WifiSettings>())
                .RepeatAfterDelay(WIFI_SETUP_POLLING)
                .FirstAsync(s => !s.Status.Equals(WifiSettings.TestStatus.IN_PROGRESS))
                .ToTask(token);

            if (wifiSettings.Equals(result))
                return result;

            // The settings and the force flag are the compose parameters of the write message.
            using var writeSetupMessage = new WriteWifiSetupMessage(device);
            await SendAndReceive(device, writeSetupMessage, MAX_TRIES,
                SEND_TIMEOUT_MS, ANSWER_TIMEOUT_MS, token, null, wifiSettings, force);

            // Returns the first read after the write, even if that read still reports IN_PROGRESS.
            if (force)
                return await SendAndReceive(device, readSetupMessage, MAX_TRIES,
                    SEND_TIMEOUT_MS, ANSWER_TIMEOUT_MS, token, null, false);

            // Timer makes each read happen 5 s after the previous one, with the first 5 s after
            // the write; Repeat starts a new timer after each read.
            return await Observable.Timer(WIFI_SETUP_POLLING).SelectMany(
                        _ => Observable.
                            FromAsync(t =>
                                SendAndReceive(device, readSetupMessage, MAX_TRIES,
                                    SEND_TIMEOUT_MS, ANSWER_TIMEOUT_MS, t, null, false)))
                    .Catch((MessageTimeoutException _) => Observable.Empty<WifiSettings>())
                    .Repeat().FirstAsync(s => !s.Status.Equals(WifiSettings.TestStatus.IN_PROGRESS))
                    .ToTask(token);
        }

        /// <summary>
        /// Maps the scan type to its device mode and, on the first attempt only, flips that mode:
        /// it sends !enabled with a duration of 0. It then waits until the mode reads false and
        /// fetches the scan result. A scan that is off is therefore switched on and its result read
        /// once the flag clears; a scan already running is switched off instead.
        /// </summary>
        private async Task<NetworkScan> ScanForNetworksOneShotInternal(BleDevice device, CancellationToken token,
            NetworkScan.NetworkScanType type)
        {
            // Any scan type other than CELLS or WIFI throws before anything is sent.
            var deviceModeType = type switch
            {
                NetworkScan.NetworkScanType.CELLS => DeviceModes.DeviceModeType.NETWORK_SCAN,
                NetworkScan.NetworkScanType.WIFI => DeviceModes.DeviceModeType.WIFI_SCAN,
                _ => throw new ArgumentOutOfRangeException(nameof(type), type, null)
            };

            using var readModeMessage = new ReadModeMessage(device);
            using var setModeMessage = new SetModeMessage(device);
            if (_processStep == ProcessSteps.NONE)
            {
                var networkScanEnabled =
                    (await SendAndReceive(device, readModeMessage, MAX_TRIES, SEND_TIMEOUT_MS,
                        ANSWER_TIMEOUT_MS, token, null)).Modes
                    .Get(deviceModeType,
                        () => new ProcessNotSupportedException($"Unknown scan mode {type}"));

                await SendAndReceive(device, setModeMessage, MAX_TRIES,
                    SEND_TIMEOUT_MS, ANSWER_TIMEOUT_MS, token, null, deviceModeType, !networkScanEnabled, 0L);

                // After a reconnect the retry skips the mode switch and goes straight to waiting.
                _processStep = ProcessSteps.STEP_1;
            }

            // Polls the mode every 5 s; a failed read ends the wait with that error, which
            // PersistentProcess may retry.
            await Observable.Timer(NETWORK_MODE_POLLING).SelectMany(
                    _ => Observable.FromAsync(t => SendAndReceive(device, readModeMessage, MAX_TRIES,
                        SEND_TIMEOUT_MS, ANSWER_TIMEOUT_MS, t, null)))
                .Repeat()
                .FirstAsync(res => !res.Modes[deviceModeType])
                .ToTask(token);

            using var scanMessage = new NetworkScanMessage(device);
            return await SendAndReceive(device, scanMessage, MAX_TRIES,
                SEND_TIMEOUT_MS, ANSWER_TIMEOUT_MS, token, null, type);
        }

        /// <summary>
        /// Runs scan rounds until cancelled. Each round first switches the mode off and waits for
        /// it to read false when it was already on. It then enables the scan with a duration of
        /// 120000 ms and polls results every 10 s, pushing each one to observer, for about 2
        /// minutes 10 seconds. The loop then starts the next round.
        /// </summary>
        private async Task ScanForNetworksInternal(BleDevice device, IObserver<NetworkScan> observer,
            CancellationToken token, CompositeDisposable disposable,
            NetworkScan.NetworkScanType type)
        {
            var deviceModeType = type switch
            {
                NetworkScan.NetworkScanType.CELLS => DeviceModes.DeviceModeType.NETWORK_SCAN,
                NetworkScan.NetworkScanType.WIFI => DeviceModes.DeviceModeType.WIFI_SCAN,
                _ => throw new ArgumentOutOfRangeException(nameof(type), type, null)
            };

            using var readModeMessage = new ReadModeMessage(device);
            using var setModeMessage = new SetModeMessage(device);

            // On disposal the mode-off command is sent without awaiting its answer and with
            // CancellationToken.None, because the process token is already cancelled by then.
            disposable.Add(() => ObjectUtils.SuppressException(() =>
            {
                using (var message = new SetModeMessage(device))
                {
                    message.ComposeMessage(null, deviceModeType, false, 0L);
                    Send(device, message, CancellationToken.None);
                }
            }));

            while (true)
            {
                var networkScanEnabled =
                    (await SendAndReceive(device, readModeMessage, MAX_TRIES, SEND_TIMEOUT_MS,
                        ANSWER_TIMEOUT_MS, token, null)).Modes
                    .Get(deviceModeType,
                        () => new ProcessNotSupportedException($"Unknown scan mode {type}"));

                // A scan already running is stopped first, so each round starts from a fresh
                // enable.
                if (networkScanEnabled)
                {
                    await SendAndReceive(device, setModeMessage, MAX_TRIES,
                        SEND_TIMEOUT_MS, ANSWER_TIMEOUT_MS, token, null, deviceModeType, false, 0L);

                    await Observable.Timer(NETWORK_MODE_POLLING).SelectMany(
                            _ => Observable.FromAsync(t => SendAndReceive(device, readModeMessage, MAX_TRIES,
                                SEND_TIMEOUT_MS, ANSWER_TIMEOUT_MS, t, null)))
                        .Repeat()
                        .FirstAsync(res => !res.Modes[deviceModeType])
                        .ToTask(token);
                }

                // TotalMilliseconds of NETWORK_SCAN_TIMEOUT gives 120000 as the scan duration sent
                // to the device.
                await SendAndReceive(device, setModeMessage, MAX_TRIES,
                    SEND_TIMEOUT_MS, ANSWER_TIMEOUT_MS, token, null, deviceModeType, true,
                    (long)NETWORK_SCAN_TIMEOUT.TotalMilliseconds);

                using var scanMessage = new NetworkScanMessage(device);
                // The TakeUntil deadline is fixed when this line runs: current time plus 2 minutes
                // plus 10 s. A result read every 10 s gives about 13 emissions per round.
                await Observable.Timer(NETWORK_SCAN_POLLING).SelectMany(
                        _ => Observable.FromAsync(t => SendAndReceive(device, scanMessage, MAX_TRIES,
                            SEND_TIMEOUT_MS, ANSWER_TIMEOUT_MS, t, null, type)))
                    .Do(observer.OnNext)
                    .Repeat()
                    .TakeUntil(DateTimeOffset.UtcNow.Add(NETWORK_SCAN_TIMEOUT).AddSeconds(10))
                    .ToTask(token);
            }
        }

        /// <summary>
        /// Reads the modes and, if TRANSMISSION_TEST is off and this is the first attempt, switches
        /// it on with duration 0 and marks STEP_1. It then waits until the flag reads false and
        /// returns the network information requested with type AUTO. If the test is already on, it
        /// does not start another; it only waits for the current one to finish.
        /// </summary>
        private async Task<NetworkInfo> GetRealNetworkInfoInternal(BleDevice device, CancellationToken token)
        {
            using var readModeMessage = new ReadModeMessage(device);
            var modes = (await SendAndReceive(device, readModeMessage, MAX_TRIES,
                SEND_TIMEOUT_MS, ANSWER_TIMEOUT_MS, token, null)).Modes;

            if (!modes.Get(DeviceModes.DeviceModeType.TRANSMISSION_TEST,
                () => new ProcessNotSupportedException()) && _processStep == ProcessSteps.NONE)
            {
                using var setModeMessage = new SetModeMessage(device);
                await SendAndReceive(device, setModeMessage, MAX_TRIES,
                    SEND_TIMEOUT_MS, ANSWER_TIMEOUT_MS, token, null,
                    DeviceModes.DeviceModeType.TRANSMISSION_TEST, true, 0L);

                _processStep = ProcessSteps.STEP_1;
            }

            await Observable.FromAsync(t => SendAndReceive(device, readModeMessage, MAX_TRIES,
                    SEND_TIMEOUT_MS, ANSWER_TIMEOUT_MS, t, null))
                .RepeatAfterDelay(NETWORK_INFO_POLLING)
                .FirstAsync(res => !res.Modes[DeviceModes.DeviceModeType.TRANSMISSION_TEST])
                .ToTask(token);

            using var networkInfoMessage = new NetworkInfoMessage(device);
            return await SendAndReceive(device, networkInfoMessage, MAX_TRIES,
                SEND_TIMEOUT_MS, ANSWER_TIMEOUT_MS, token, null, NetworkInfo.NetworkType.AUTO);
        }

        /// <summary>
        /// Two-state marker for whether the mode switch of a multi-step process has already been
        /// sent.
        /// </summary>
        private enum ProcessSteps
        {
            NONE,
            STEP_1
        }

        #endregion

        #region ConScan

        /// <summary>
        /// Thread-safe lazy singleton; the constructor is private, so Instance is the only way to
        /// get a manager.
        /// </summary>
        private static readonly Lazy<BleManager> INSTANCE = new(() => new BleManager(), true);

        public static BleManager Instance => INSTANCE.Value;

        public bool IsScanning => _adapter.IsScanning;

        public bool ScanEnabled
        {
            get => _scanEnabled;
            private set => _scanEnabled = value;
        }

        /// <summary>
        /// Each read returns a new observable on the same subject, delivering on the UI scheduler.
        /// </summary>
        public IObservable<BleScan> ScanHandler => _scanSubject.Subj.ObserveOn(RxApp.MainThreadScheduler);

        /// <summary>
        /// Taken from the last emitted scan, not from _devices directly.
        /// </summary>
        public BleDevice[] Devices => _scanSubject.Value.Found;

        public BleDevice ConnectedDevice
        {
            get => _device;
            private set => _device = value;
        }

        public bool IsOn => _manager.IsOn;

        /// <summary>
        /// The setter pushes the mode to the adapter and multiplies Duration by 1000 for the
        /// adapter timeout, so a Duration of 10 becomes 10000.
        /// </summary>
        public BleScanConfig ScanConfig
        {
            get => _scanConfig;
            private set
            {
                _scanConfig = value;
                _adapter.ScanMode = _scanConfig.Mode;
                _adapter.ScanTimeout = _scanConfig.Duration * SEND_TIMEOUT_MS;
            }
        }

        /// <summary>
        /// The setter cancels and disposes the old source before storing the new one. Any token
        /// taken from the old source is then cancelled, which stops the scan loop, connection
        /// attempt or exchange that used it.
        /// </summary>
        private CancellationTokenSource TokenSource
        {
            get => _tokenSource;
            set
            {
                _tokenSource.Cancel();
                _tokenSource.Dispose();
                _tokenSource = value;
            }
        }

        /// <summary>
        /// _tokenSource is created directly rather than through the property, because the setter
        /// would cancel a source that does not exist yet. OnAdapterChanged and BleEnabled both
        /// listen to StateChanged separately.
        /// </summary>
        private BleManager()
        {
            Debug.Init();

            _manager = CrossBluetoothLE.Current;
            _adapter = _manager.Adapter;
            ScanConfig = BleScanConfig.FAST;

            _adapter.DeviceDiscovered += OnDeviceDiscovered;
            _adapter.DeviceConnectionLost += OnConnectionLost;
            _adapter.DeviceDisconnected += OnDeviceDisconnected;

            _devices = new HashSet<BleDevice>();
            _deviceMap = new Dictionary<Guid, BleDevice>();

            _scanSubject = new BehaviorSyncSubject<BleScan>(new BleScan(Array.Empty<BleDevice>(),
                Array.Empty<BleDevice>()));

            _tokenSource = new CancellationTokenSource();
            _connectionLock = new SemaphoreSlim(1, 1);

            _manager.StateChanged += OnAdapterChanged;
            BleEnabled = Observable
                .FromEventPattern<BluetoothStateChangedArgs>(
                    h => _manager.StateChanged += h,
                    h => _manager.StateChanged -= h)
                .Select(args => args.EventArgs.NewState)
                .Where(state => state.Equals(BluetoothState.On) ||
                                state.Equals(BluetoothState.Off) ||
                                state.Equals(BluetoothState.Unauthorized))
                .Select(state => state.Equals(BluetoothState.On))
                .ObserveOn(RxApp.MainThreadScheduler);
        }

        /// <summary>
        /// Applies a new config if it differs. On the first enable, or when restart is set, it
        /// starts the loop. A first enable also clears the device list and emits an empty scan. The
        /// loop starts only when the adapter is on and no device is connected. Otherwise only the
        /// flag is set, and OnAdapterChanged or Disconnect starts the loop later.
        /// </summary>
        public async Task<IObservable<BleScan>> Scan(BleScanConfig scanConfig = null,
            bool restart = false)
        {
            if (scanConfig is not null && !scanConfig.Equals(ScanConfig))
                ScanConfig = scanConfig;

            if (!ScanEnabled | restart)
            {
                if (!ScanEnabled)
                {
                    ScanEnabled = true;
                    Clear();
                }

                if (IsOn && ConnectedDevice is null)
                {
                    // Captured before the cancel, because cancelling ends the current scan and
                    // IsScanning would change.
                    var restartScan = restart && IsScanning;
                    TokenSource.Cancel();

                    if (restartScan)
                        await Task.Delay(SCAN_STOP_MS);

                    Task.Run(LoopScan);
                }
            }

            Trace.Message("Scan enabled.");

            return ScanHandler;
        }

        /// <summary>
        /// The token is cancelled only with no device connected, because otherwise it belongs to
        /// the connection. Clearing the flag stops OnAdapterChanged and Disconnect from restarting
        /// the loop; a running LoopScan exits on its token, not on the flag.
        /// </summary>
        public Task StopScan()
        {
            Trace.Message("Scan stopping...");

            if (ConnectedDevice == null)
            {
                TokenSource.Cancel();
            }

            ScanEnabled = false;

            return Task.FromResult(0);
        }

        /// <summary>
        /// Returns the device from the last scan if present. Otherwise it starts a fast scan and
        /// waits for the first emission containing the id. The only limit is token; there is no
        /// timeout of its own.
        /// </summary>
        public async Task<BleDevice> ScanForDevice(uint idDevice, CancellationToken token)
        {
            var device = Devices.FirstOrDefault(d => d.IdDevice == idDevice);
            if (device != null) return device;
            await Scan(BleScanConfig.FAST);

            device = await ScanHandler
                .SelectMany(ds => ds.Found)
                .FirstAsync(d => d.IdDevice == idDevice)
                .ToTask(token);

            return device;
        }

        /// <summary>
        /// Assigning TokenSource cancels any previous loop, connection attempt or exchange. Each
        /// round scans for the service GUIDs, filtered by BleDevice.IsValid, then prunes devices
        /// older than TTL and emits them as lost. It then waits Delay × 1000 ms, so a Delay of 2
        /// gives 2000 ms. The loop ends on cancellation or when the adapter is off.
        /// </summary>
        private async void LoopScan()
        {
            TokenSource = new CancellationTokenSource();
            var token = TokenSource.Token;
            try
            {
                while (!token.IsCancellationRequested && IsOn)
                {
                    await _adapter.StartScanningForDevicesAsync(IBleService.SERVICE_GUIDS, BleDevice.IsValid, false,
                        token);

                    token.ThrowIfCancellationRequested();

                    var now = DateTime.UtcNow;
                    // Example: a device last seen 31 s ago is older than TTL (30 s), so it is
                    // removed and listed in the lost array.
                    var oldItems = _devices.Where(d => now - d.LastSeenOn > TTL).ToArray();
                    oldItems.ForEach(d => _devices.Remove(d));

                    SignalScan(oldItems);

                    await Task.Delay(ScanConfig.Delay * SEND_TIMEOUT_MS, token);
                }
            }
            catch (OperationCanceledException)
            {
                // Thrown from task delay. Ignore when disposed.
            }
            catch (Exception e)
            {
                // Only unexpected errors get here; they stop the loop and are logged.
                TokenSource.Cancel();
                Trace.Message(e.ToString());

                // Errors while the adapter is off are not pushed as OnError, because
                // OnAdapterChanged restarts scanning once it turns on.
                if (IsOn)
                    SignalScan(e);
            }
        }

        /// <summary>
        /// Always empties the visible set and emits an empty scan. With eraseCache it also disposes
        /// every cached device and forgets it, so later discoveries create new objects.
        /// </summary>
        private void Clear(bool eraseCache = false)
        {
            _devices.Clear();
            if (eraseCache)
            {
                _deviceMap.ForEach(d => d.Value.Dispose());
                _deviceMap.Clear();
            }

            SignalScan();
        }

        #endregion ConScan

        #region ConConnections

        /// <summary>
        /// Scans until the device appears, then asks the device itself to connect.
        /// </summary>
        public async Task<BleDevice> ConnectTo(uint idDevice, CancellationToken token)
        {
            var device = await ScanForDevice(idDevice, token);
            await device.ConnectAsync(token);

            return device;
        }

        /// <summary>
        /// A different connected device is disconnected first without restarting the scan; the same
        /// device returns at once. The lock must be taken within 5 s and then belongs to ReConnect,
        /// or is released on each early return here.
        /// </summary>
        internal async Task Connect(BleDevice device)
        {
            if (ConnectedDevice is not null)
            {
                if (device.Equals(ConnectedDevice))
                    return;

                await Disconnect(false);
            }

            if (!await _connectionLock.WaitAsync(5000))
            {
                // This should not really happen, but if we do have any deadlock return error to
                // allow the app to do some re-initialisation.
                Trace.Message("Connect locked at the beginning. Failure...");
                device.RaiseConnectionError("Internal failure. Please restart the app", true);
                return;
            }

            // Mark device
            ConnectedDevice = device;

            // With the adapter off, the device stays as ConnectedDevice, so turning the adapter on
            // makes OnAdapterChanged call OnConnectionLost and retry.
            if (!IsOn)
            {
                device.RaiseConnectionError(new BleNotEnabledException(), true);
                _connectionLock.Release();
                return;
            }

            // Read before TokenSource is replaced, because the replacement cancels the scan loop.
            var restartScan = IsScanning;
            // Initialize timeout
            TokenSource = new CancellationTokenSource();

            device.SignalConnection(BleConnectionStatus.CONNECTING, null, false);

            // Throws OperationCanceledException if stop scan called
            if (restartScan)
            {
                // Delay a bit after scan since there are a few issues with connection if it goes too fast
                try
                {
                    await Task.Delay(CONNECTION_DELAY_AFTER_SCAN_MS, TokenSource.Token);
                }
                catch (OperationCanceledException)
                {
                    if (!IsOn)
                    {
                        device.RaiseConnectionError(new BleNotEnabledException(), false);
                    }

                    _connectionLock.Release();

                    return;
                }
            }

            // Each new connection starts the backoff again from 500 ms.
            _reconnectDelay = RECONNECT_DELAY_START_MS;

            Task.Run(() => ReConnect(device, TokenSource.Token));
        }

        /// <summary>
        /// Keeps trying while the token is live, a device is current and it is not yet connected.
        /// Each attempt has a 15 s limit; success registers the services and signals CONNECTED.
        /// Failures are reported, followed by a backoff wait that doubles each time. The caller
        /// must hold _connectionLock, which is always released in finally.
        /// </summary>
        private async void ReConnect(BleDevice device, CancellationToken token)
        {
            try
            {
                while (!token.IsCancellationRequested && ConnectedDevice is not null && !device._isConnected)
                {
                    device.SignalConnection(BleConnectionStatus.CONNECTING, null, false);

                    try
                    {
                        // The timeout source is linked to token; when only the 15 s limit fires,
                        // token itself stays uncancelled, so the failure counts as a timeout, not
                        // as a stop.
                        using (var timeout = CancellationTokenSource.CreateLinkedTokenSource(token))
                        {
                            timeout.CancelAfter(CONNECTION_TIMEOUT_MS);
                            await _adapter.ConnectToDeviceAsync(device.Peripheral,
                                new ConnectParameters(false, true), timeout.Token);

                            await device.RegisterService(timeout.Token);
                            device.SignalConnection(BleConnectionStatus.CONNECTED, null, false);
                            return;
                        }
                    }
                    catch (Exception e)
                    {
                        // A stop by Disconnect, a new TokenSource or a cleared ConnectedDevice
                        // ends quietly while the adapter is on.
                        if (IsOn && (token.IsCancellationRequested || ConnectedDevice is null))
                            return; // Cancelled so return tell errors

                        // Need to send this. Further the system can be confused/infinite loop
                        // It was marked as ok (or seemed to...)
                        if (device.Peripheral.State == DeviceState.Connected)
                            await ObjectUtils.SuppressException(() => _adapter.DisconnectDeviceAsync(device
                                .Peripheral));

                        if (!IsOn)
                        {
                            // Failure but due to adapter being switched off, no need to report errors on this connection.
                            device.RaiseConnectionError(new BleNotEnabledException(), false);
                            return;
                        }

                        // A cancellation here, given the checks above, comes from the 15 s limit.
                        if (e is OperationCanceledException)
                        {
                            device.RaiseConnectionError("Connection timeout", false);
                        }
                        else
                        {
                            device.RaiseConnectionError(e, false);
                        }
                    }

                    // Cancellation during the wait jumps to the outer catch, and finally still
                    // releases the lock.
                    await Task.Delay(_reconnectDelay, token);

                    // Example: after a failure at 32000 ms the next delay is Math.Min(64000,
                    // 60000), which is 60000 ms.
                    _reconnectDelay = Math.Min(2 * _reconnectDelay, RECONNECT_DELAY_MAX_MS);
                }
            }
            catch (OperationCanceledException)
            {
                if (!IsOn)
                {
                    device.RaiseConnectionError(new BleNotEnabledException(), false);
                }

                // OK
            }
            finally
            {
                // Released here because Connect and OnConnectionLost hand the lock over to this
                // method.
                _connectionLock.Release();
            }
        }

        /// <summary>
        /// A request for any device other than the current one is ignored.
        /// </summary>
        internal async Task Disconnect(BleDevice bleDevice)
        {
            if (bleDevice.Equals(ConnectedDevice))
                await Disconnect();
        }

        /// <summary>
        /// Clears ConnectedDevice and cancels the token before disconnecting, so ReConnect stops
        /// and the resulting disconnect event is ignored by OnDeviceDisconnected. Errors from the
        /// adapter are reported on the device, not thrown. If scanning is enabled and restartScan
        /// is set, the loop restarts.
        /// </summary>
        private async Task Disconnect(bool restartScan = true)
        {
            if (ConnectedDevice is null || ConnectedDevice._isDisconnecting)
                return;

            // Captured before the status is changed to DISCONNECTING.
            var waitForLock = ConnectedDevice._isConnecting;

            ConnectedDevice.SignalConnection(BleConnectionStatus.DISCONNECTING, null, false);
            var device = ConnectedDevice;
            ConnectedDevice = null;
            TokenSource.Cancel();

            if (device.Peripheral.State == DeviceState.Connected)
            {
                // Taking and releasing the lock at once only waits for an attempt still in
                // progress to finish before disconnecting.
                if (waitForLock)
                {
                    await _connectionLock.WaitAsync();
                    _connectionLock.Release();
                }

                try
                {
                    await _adapter.DisconnectDeviceAsync(device.Peripheral);
                }
                catch (Exception e)
                {
                    device.RaiseConnectionError(e, false);
                }
            }

            device.SignalConnection(BleConnectionStatus.DISCONNECTED, null, false);

            if (restartScan && ScanEnabled && IsOn)
            {
                Task.Run(LoopScan);
            }
        }

        /// <summary>
        /// A known peripheral Id reuses the cached BleDevice and refreshes its Peripheral; an
        /// unknown Id creates and caches a new one. Adding to the HashSet ignores a device already
        /// present, and every discovery emits a fresh scan.
        /// </summary>
        private void OnDeviceDiscovered(object sender, DeviceEventArgs e)
        {
            if (_deviceMap.TryGetValue(e.Device.Id, out var found))
            {
                Trace.Message("update peripheral " + e.Device.Name);
                found.Peripheral = e.Device;
            }
            else
            {
                Trace.Message("found new peripheral " + e.Device.Name);
                found = new BleDevice(e.Device);

                _deviceMap[e.Device.Id] = found;
            }

            _devices.Add(found);
            SignalScan();
        }

        /// <summary>
        /// Treated as a connection loss only when the current device's peripheral is now
        /// Disconnected and the Id matches. A disconnect started by Disconnect is ignored, because
        /// ConnectedDevice is already null by then.
        /// </summary>
        private void OnDeviceDisconnected(object sender, DeviceEventArgs deviceEventArgs)
        {
            var connected = ConnectedDevice;
            if (connected is { Peripheral.State: DeviceState.Disconnected } &&
                connected.Id.Equals(deviceEventArgs.Device.Id))
            {
                var error = new DeviceErrorEventArgs()
                {
                    Device = deviceEventArgs.Device,
                    ErrorMessage = "Connection reset by Central",
                };

                OnConnectionLost(this, error);
            }
        }

        // This one happens quite often and should just call reconnect
        private void OnConnectionLost(object sender, DeviceErrorEventArgs e)
        {
            // Takes the lock without waiting; if a connect or reconnect already holds it, this
            // event is dropped. Each early return below releases the lock, and otherwise ReConnect
            // releases it.
            if (!_connectionLock.Wait(0))
            {
                // I think this can happen if we turned off BT while reconnecting.
                Trace.Message("Device connection unable to recover: " + e?.Device.Name + " " +
                              e?.ErrorMessage);

                return;
            }

            // Reads as ConnectedDevice is null, or e is given and names another device; a null e
            // comes from OnAdapterChanged and skips the Id check.
            if (ConnectedDevice is null || !(e is null) && !ConnectedDevice.Id.Equals(e.Device.Id))
            {
                // Disposed or on the wrong device so just
                Trace.Message("Received connection lost on non-connected device: " + e?.Device.Name + " " +
                              e?.ErrorMessage);
                _connectionLock.Release();
                return;
            }

            if (!IsOn)
            {
                ConnectedDevice.RaiseConnectionError(new BleNotEnabledException(), false);
                _connectionLock.Release();
                return;
            }

            if (e is not null)
            {
                ConnectedDevice.RaiseConnectionError("Connection lost " + e.ErrorMessage, false);
            }

            // The new source cancels a running scan loop or exchange before reconnecting.
            TokenSource = new CancellationTokenSource();
            _reconnectDelay = RECONNECT_DELAY_START_MS;

            // Called directly; being async void, it returns to this handler at its first await.
            ReConnect(ConnectedDevice, TokenSource.Token);
        }

        /// <summary>
        /// Off, TurningOff or Unauthorized cancel the current token, which ends the scan loop, a
        /// reconnect or an exchange. A change to On from another state reconnects the current
        /// device or restarts the scan loop.
        /// </summary>
        private void OnAdapterChanged(object sender, BluetoothStateChangedArgs e)
        {
            if (e.NewState.Equals(BluetoothState.Off)
                || e.NewState.Equals(BluetoothState.TurningOff)
                || e.NewState.Equals(BluetoothState.Unauthorized))
            {
                Trace.Message("Stopping everything since adapter being turned off");
                TokenSource.Cancel();
            }
            else if (e.NewState.Equals(BluetoothState.On) && !e.OldState.Equals(BluetoothState.On))
            {
                if (ConnectedDevice is not null)
                {
                    Trace.Message("Reconnecting due to adapter being turned on");

                    OnConnectionLost(this, null);
                }
                else if (ScanEnabled)
                {
                    Trace.Message("Restarting scan due to adapter being turned on");
                    Task.Run(LoopScan);
                }
            }
        }

        #endregion ConConnections

        #region ConSignal

        /// <summary>
        /// Publishes a snapshot of _devices with the given lost devices, or an empty lost list by
        /// default.
        /// </summary>
        private void SignalScan(BleDevice[] lostDevices = null)
        {
            _scanSubject.OnNext(new BleScan(_devices.ToArray(), lostDevices ?? Array.Empty<BleDevice>()));
        }

        /// <summary>
        /// Pushes the error to scan subscribers.
        /// </summary>
        private void SignalScan(Exception e)
        {
            _scanSubject.OnError(e);
        }

        #endregion ConSignal

        #region ConDispose

        /// <summary>
        /// Handlers are removed first, so the disconnect that follows raises no reconnection.
        /// Disconnect is started without being awaited. Its synchronous part clears ConnectedDevice
        /// and cancels the token, then Clear(true) disposes every cached device before the subject
        /// is disposed.
        /// </summary>
        public void Dispose()
        {
            _adapter.DeviceDisconnected -= OnDeviceDisconnected;
            _adapter.DeviceConnectionLost -= OnConnectionLost;
            _adapter.DeviceDiscovered -= OnDeviceDiscovered;
            _manager.StateChanged -= OnAdapterChanged;

            _ = Disconnect();
            TokenSource.Cancel();

            ConnectedDevice = null;

            Clear(true);
            _scanSubject.Dispose();
        }

        #endregion ConDispose

        #region UpDownModel

        /// <summary>
        /// Uploads from uploadParams.Offset in packets of PacketSize, reading the next packet while
        /// the device answers the current one. Full packets made only of 0xFF are not sent; a JUMP
        /// with the new stream position is sent in their place. Intermediate answers must be NEXT
        /// and the final answer must be OK. Progress runs 0–99 by position and reaches 100 on
        /// success.
        /// </summary>
        private async Task UploadData(BleDevice device, Stream stream, UploadParams uploadParams,
            IProgress<int> progress, CancellationToken token)
        {
            stream.Seek(uploadParams.Offset, SeekOrigin.Begin);

            using var dataMsg = new DataMessage(device);
            using var okMsg = new OkMessage(device);
            OkData result;

            var (buffer, jumped) = await GetNext(stream, uploadParams.PacketSize, token);
            do
            {
                // Example: Position 250 of Length 1000 reports 250 × 99 / 1000, which is 24.
                progress?.Report((int)(stream.Position * 99 / stream.Length));

                Task<OkData> responseTask;
                // A data packet; when nothing remains after it, the answer timeout becomes
                // UPLOAD_END_TIMEOUT_MS.
                if (jumped <= 0)
                {
                    responseTask = SendAndReceive(device, dataMsg, MAX_TRIES_DATA_PACKET, UPLOAD_SEND_TIMEOUT,
                        (StreamUtils.HasRemaining(stream) ? UPLOAD_PACKET_TIMEOUT_MS : UPLOAD_END_TIMEOUT_MS),
                        token, null, buffer);
                }
                else
                {
                    // stream.Position is where the first non-skipped byte starts, because GetNext
                    // seeks back. Example: 3 skipped blocks give an answer timeout of 3 × 10000 =
                    // 30000 ms.
                    responseTask = SendAndReceive(device, okMsg, MAX_TRIES_DATA_PACKET, SEND_TIMEOUT_MS,
                        StreamUtils.HasRemaining(stream) ? UPLOAD_PACKET_TIMEOUT_MS * jumped : UPLOAD_END_TIMEOUT_MS,
                        token, null, OkData.OkCode.JUMP, stream.Position);
                }

                // Checked after the current packet was read; trailing all-0xFF blocks leave
                // nothing remaining, so the JUMP becomes the final message and must return OK.
                if (StreamUtils.HasRemaining(stream))
                {
                    (buffer, jumped) = await GetNext(stream, uploadParams.PacketSize, token);
                    result = await responseTask;

                    if (!result.IsNext)
                    {
                        throw new InternalFailureException((int)dataMsg.QueryCode, dataMsg.QueryVersion,
                            "Wrong control code; NEXT expected");
                    }
                }
                else
                {
                    result = await responseTask;

                    if (!result.IsOk)
                    {
                        throw new CorruptedMessageException((int)dataMsg.QueryCode, dataMsg.QueryVersion,
                            "Hash check failed");
                    }

                    progress?.Report(100);
                    break;
                }
            } while (true);
        }

        /// <summary>
        /// Reads packets until one is shorter than packetSize or holds a byte other than 0xFF,
        /// counting the full 0xFF packets skipped. If any were skipped, the data packet that
        /// stopped the scan is sought back over and an empty buffer is returned with the count.
        /// Example: with packetSize 4, the bytes FF×8 then 01 02 give ([], 2), and the next call
        /// gives ([01 02], 0).
        /// </summary>
        private static async Task<KeyValuePair<byte[], int>> GetNext(Stream stream, int packetSize,
            CancellationToken token)
        {
            var jumpedBlocks = 0;
            var buffer = new byte[] { };
            var lastJump = true;

            while (StreamUtils.HasRemaining(stream))
            {
                buffer = new byte[Math.Min(StreamUtils.Remaining(stream), packetSize)];
                await stream.ReadAsync(buffer, token);

                // A short final packet always counts as data, even if it is all 0xFF.
                if (buffer.Length < packetSize || !buffer.All(bit => bit == 0xFF))
                {
                    lastJump = false;
                    break;
                }

                jumpedBlocks++;
            }

            if (jumpedBlocks > 0)
            {
                if (!lastJump)
                {
                    stream.Seek(-buffer.Length, SeekOrigin.Current);
                }

                buffer = new byte[] { };
            }

            return KeyValuePair.Create(buffer, jumpedBlocks);
        }

        /// <summary>
        /// A DataReceived subscription assembles incoming chunks into DownloadMessage objects and
        /// queues each completed one. After the start request, answers before the one whose
        /// AnswerId matches its QueryId are skipped. After that, every answer except code 0x61 is
        /// appended as data. An answer with code 0x61 ends the transfer: the data is hash-checked
        /// and a FileTransfer is returned. Without a file the data goes to memory and is returned
        /// as a byte array.
        /// </summary>
        internal async Task<FileTransfer> Download(BleDevice device, FileTransfer.DownloadType type,
            FileInfo file, IProgress<long> progress, CancellationToken defToken, byte? version = null)
        {
            defToken.ThrowIfCancellationRequested();
            device.AssertConnection();

            SetBusy();
            try
            {
                TokenSource = CancellationTokenSource.CreateLinkedTokenSource(defToken);
                var token = TokenSource.Token;

                var buffer = new BufferBlock<DownloadMessage>();
                var message = new DownloadMessage(device);
                using var subscription = device.DataReceived
                    .Subscribe(b =>
                    {
                        // WriteAnswer returning false means the message needs more chunks; only a
                        // complete message is queued and replaced.
                        if (!message.WriteAnswer(b)) return;

                        buffer.Post(message);
                        message = new DownloadMessage(device);
                    });

                // Start downloading - set a higher connection interval
                device.Peripheral.UpdateConnectionInterval(ConnectionInterval.High);
                using var startMessage = new DownloadMessage(device);
                // The start request waits up to 10000 ms for its answer instead of the default
                // 3500.
                _ = await SendAndReceive(device, startMessage, MAX_TRIES,
                        SEND_TIMEOUT_MS, 10000, token, version, type);

                progress?.Report(0);

                // Stays true until the closing message arrives, so a hash failure after that sends
                // no KO message.
                var terminate = true;
                try
                {
                    await using (Stream downloadStream =
                                 (Stream)file?.Open(FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None)
                                 ?? new MemoryStream())
                    {
                        // Truncates an existing file, because OpenOrCreate keeps old content.
                        downloadStream.SetLength(0);

                        BleMessage.MsgId = (byte)(startMessage.QueryId - 1);
                        var started = false;
                        do
                        {
                            // ReceiveAsync throws TimeoutException when no message arrives within
                            // 3500 ms; that error is wrapped below as InvalidMessageException.
                            var msg = await buffer.ReceiveAsync(TimeSpan.FromMilliseconds(ANSWER_TIMEOUT_MS),
                                token);
                            using (msg)
                            {
                                // Check message is mine
                                if (!started && startMessage.QueryId == msg.AnswerId)
                                    started = true;

                                if (!started)
                                    continue;

                                if (msg.AnswerCodeEffective != 0x61)
                                {
                                    // Write data
                                    await downloadStream.WriteAsync(msg.ParseMessage().RawPacket, token);
                                    progress?.Report(downloadStream.Length);

                                    continue;
                                }

                                terminate = false;
                                // Completing the buffer makes it refuse further posts from the
                                // subscription.
                                buffer.Complete();

                                var endMsg = new DownloadEndMessage(msg).ParseMessage();
                                StreamUtils.Rewind(downloadStream);
                                if (!HashUtils.CheckHash(endMsg.HashType, downloadStream, endMsg.Hash))
                                {
                                    throw new CorruptedMessageException(
                                        (int)startMessage.QueryCode, startMessage.QueryVersion,
                                        "Download Hash check failed");
                                }

                                // For a file the last argument is an empty array, since only a
                                // MemoryStream yields bytes.
                                return new FileTransfer(file, downloadStream.Length, endMsg.HashType,
                                    endMsg.Hash, endMsg.SignatureType, endMsg.Signature,
                                    (downloadStream as MemoryStream)?.ToArray() ?? Array.Empty<byte>());
                            }
                        } while (true);
                    }
                }
                catch (Exception e)
                {
                    // A partial file is deleted on any failure, and errors from the delete are
                    // suppressed.
                    if (file != null && file.Exists)
                        ObjectUtils.SuppressException(file.Delete);

                    if (!IsOn)
                        throw new BleNotEnabledException(e);

                    // A KO message is sent only when the closing message was not yet received, and
                    // failures sending it are suppressed.
                    if (terminate)
                        await ObjectUtils.SuppressException(() => SendTerminationMessage(device, startMessage));

                    // BleException and cancellation are rethrown with their original stack;
                    // anything else becomes InvalidMessageException.
                    if (e is BleException or OperationCanceledException)
                        ExceptionDispatchInfo.Capture(e).Throw();
                    else
                        throw new InvalidMessageException((int)startMessage.QueryCode, startMessage.QueryVersion,
                            "Download failed", e, false);
                }

                return null;
            }
            finally
            {
                // Ask connection interval to go back to normal
                device.Peripheral.UpdateConnectionInterval(ConnectionInterval.Default);
                // Runs after the connection interval is restored, so the next operation is not
                // rejected as busy.
                _busy = false;
            }
        }

        /// <summary>
        /// Builds a KO message with error code GENERAL and the start message's answer code and
        /// version. It is sent with CancellationToken.None, so it still goes out when the download
        /// was cancelled, and no answer is awaited.
        /// </summary>
        private static Task SendTerminationMessage(BleDevice device, DownloadMessage startMessage)
        {
            using var koMessage = new KoMessage(device);

            koMessage.ComposeMessage(null,
                InvalidMessageException.ErrorCode.GENERAL,
                startMessage.AnswerCode, (byte)startMessage.AnswerVersion, null);

            return Send(device, koMessage, CancellationToken.None);
        }

        #endregion UpDownModel
    }
}
