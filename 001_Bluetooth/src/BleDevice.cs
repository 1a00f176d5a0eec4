/*
 * Wraps a discovered BLE peripheral, derives a numeric board id from its advertised name, and
 * forwards every command, transfer and connect request to the BleManager singleton. Connection
 * state lives in two places: a volatile status field and a behavior subject of BleConnection
 * snapshots. SignalConnection updates the field and then publishes a snapshot. The internal flags
 * read the field, while the public IsX methods and ConnectionHandler read the subject, so the two
 * views differ whenever Status is assigned without signalling. RegisterService must run before
 * Write, because it is the only place that assigns BleService.
 */
using Bluetooth.dataModel;
using Bluetooth.message;
using Bluetooth.service;
using Bluetooth.utils;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.Exceptions;
using System;
using System.Buffers.Binary;

using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;

namespace Bluetooth
{
    public class BleDevice : IDisposable
    {
        /// <summary>
        /// Names must start with this prefix to pass IsValid, and BoardId strips exactly its length
        /// before decoding.
        /// </summary>
        const string LANVENEX_PREFIX = "Vb1-";

        /// <summary>
        /// Holds DateTime.ToBinary output as a long so that Interlocked can read and write it
        /// atomically.
        /// </summary>
        long _lastSeenOn = 0;
        volatile IDevice _peripheral;

        public Guid Id => _peripheral.Id;

        public int Rssi => _peripheral.Rssi;

        public string Name => _peripheral.Name;

        public byte[] BoardId
        {
            get
            {
                string str = Name;
                // Recomputed on every read from the current name; it relies on the name having
                // passed IsValid, or the slice and decode throw.
                return StringExtensions.FromBase64(str[LANVENEX_PREFIX.Length..]);
            }
        }

        /// <summary>
        /// Reads the first four bytes of the board id as big-endian, so bytes 00 00 01 02 give 258;
        /// fewer than four bytes throws.
        /// </summary>
        public uint IdDevice => BinaryPrimitives.ReadUInt32BigEndian(BoardId);

        public DateTime LastSeenOn
        {
            // CompareExchange with 0 and 0 acts as an atomic read: it writes only when the value
            // is already 0, so the value never changes.
            get => DateTime.FromBinary(Interlocked.CompareExchange(ref _lastSeenOn, 0, 0));
            // The assigned value is ignored; the current UTC time is stored instead.
            private set => Interlocked.Exchange(ref _lastSeenOn, DateTime.UtcNow.ToBinary());
        }

        internal IDevice Peripheral
        {
            get => _peripheral;
            set
            {
                _peripheral = value;
                // Each peripheral replacement refreshes the last-seen timestamp.
                LastSeenOn = DateTime.UtcNow;
            }
        }

        internal IBleService BleService { get; private set; }

        /// <summary>
        /// Starts with a DISCONNECTED snapshot, so the public IsX methods have a value before any
        /// signal is sent.
        /// </summary>
        internal readonly BehaviorSyncSubject<BleConnection> _connSubject;

        /// <summary>
        /// Subscribers receive snapshots on the ReactiveUI main-thread scheduler, not on the thread
        /// that signalled.
        /// </summary>
        public IObservable<BleConnection> ConnectionHandler => _connSubject.Subj.ObserveOn(ReactiveUI.RxApp.MainThreadScheduler);

        volatile BleConnectionStatus _status;
        internal BleConnectionStatus Status
        {
            get => _status;
            set
            {
                // Cleans up the service before the field changes but keeps the instance, so a
                // later RegisterService reuses it instead of discovering again.
                if (value == BleConnectionStatus.DISCONNECTED)
                    BleService?.Cleanup();
                
                _status = value;
            }
        }

        /// <summary>
        /// Raw-field checks used internally; they can run ahead of the published snapshot.
        /// </summary>
        internal bool _isConnected => Status == BleConnectionStatus.CONNECTED;
        internal bool _isConnecting => Status == BleConnectionStatus.CONNECTING;
        internal bool _isDisconnected => Status == BleConnectionStatus.DISCONNECTED;
        internal bool _isDisconnecting => Status == BleConnectionStatus.DISCONNECTING;

        public bool IsConnected()
        {
            return _connSubject.Value.Status == BleConnectionStatus.CONNECTED;
        }

        public bool IsConnecting()
        {
            return _connSubject.Value.Status == BleConnectionStatus.CONNECTING;
        }

        public bool IsDisconnected()
        {
            return _connSubject.Value.Status == BleConnectionStatus.DISCONNECTED;
        }

        public bool IsDisconnecting()
        {
            return _connSubject.Value.Status == BleConnectionStatus.DISCONNECTING;
        }

        internal BleDevice(IDevice peripheral)
        {
            Peripheral = peripheral;
            _status = BleConnectionStatus.DISCONNECTED;
            // Stays empty until something assigns a real byte stream.
            DataReceived = Observable.Empty<byte>();

            _connSubject = new BehaviorSyncSubject<BleConnection>(new BleConnection(BleConnectionStatus.DISCONNECTED));
        }

        public async Task ConnectAsync(CancellationToken token)
        {
            // Cancelling while connecting triggers Disconnect; disposing the registration at block
            // exit stops a later cancellation from disconnecting an established link.
            await using (token.Register(async () => await Disconnect()))
            {
                await Connect();
                await WaitForConnection(token);
            }
        }

        public Task WaitForConnection(CancellationToken token)
        {
            // Completes on the first CONNECTED snapshot; cancelling the token cancels the returned
            // task.
            return ConnectionHandler.Where(c=>c.IsConnected()).FirstAsync().ToTask(token);
        }


        public void WhenConnected(Action action, System.Reactive.Disposables.CompositeDisposable disposable)
        {
            // The snapshot value is ignored, and the subscription lasts until the given
            // CompositeDisposable is disposed.
            ConnectionHandler.Where(c => c.IsConnected()).Subscribe(action).DisposedBy(disposable);
        }

        public void WhenDisconnected(Action action, System.Reactive.Disposables.CompositeDisposable disposable)
        {
            ConnectionHandler.Where(c => c.IsDisconnected()).Subscribe(action).DisposedBy(disposable);
        }

        public Task Connect()
        {
            return BleManager.Instance.Connect(this);
        }

        public Task Disconnect()
        {
            return BleManager.Instance.Disconnect(this);
        }

        public Task<Info> GetInfo(CancellationToken token = default)
        {
            // Each request builds a message bound to this device and lets BleManager send it and
            // parse the reply into the requested result type.
            return BleManager.Instance.SendMessage<Info>(this, new InfoMessage(this), token);
        }


        public Task<Alarms> GetAlarms(CancellationToken token = default, List<KeyValuePair<int, int>> paramsValue = null)
        {
            // A null parameter list becomes an empty list before sending.
            return BleManager.Instance.SendMessage<Alarms>(this, new AlarmsMessage(this), token, paramsValue: paramsValue ?? new List<KeyValuePair<int, int>>());
        }

        public Task<Slaves> CheckSlaves(CancellationToken token = default)
        {
            return BleManager.Instance.SendMessage<Slaves>(this, new CheckSlavesMessage(this), token: token);
        }

        public Task<Diagnostics> GetDiagnostics(CancellationToken token = default)
        {
            return BleManager.Instance.SendMessage<Diagnostics>(this, new DiagnosticMessage(this), token: token);
        }

        public Task<NetworkInfo> GetLastNetworkInfo(NetworkInfo.NetworkType type = NetworkInfo.NetworkType.AUTO, CancellationToken token = default)
        {
            // The chosen network type travels as the message parameter.
            return BleManager.Instance.SendMessage<NetworkInfo>(this, new NetworkInfoMessage(this), token, paramsValue: type);
        }

        public Task<DeviceProperties> GetProperties(IDictionary<int, StreamUtils.DataType> paramsValue, CancellationToken token = default)
        {
            return BleManager.Instance.SendMessage<DeviceProperties>(this, new PropertiesMessage(this), token, paramsValue: paramsValue);
        }

        public Task<DeviceProperties> SetProperties(IDictionary<int, KeyValuePair<StreamUtils.DataType, object>> paramsValue, CancellationToken token = default)
        {
            return BleManager.Instance.SendMessage<DeviceProperties>(this, new SetPropertiesMessage(this), token, paramsValue: paramsValue);
        }

        public Task SetMode(DeviceModes.DeviceModeType modeType, bool enabled, CancellationToken token = default, long timeoutMs = 0)
        {
            // Mode, enabled flag and timeout are packed into an object array in that order; the
            // OkData reply is not exposed to the caller.
            return BleManager.Instance.SendMessage<OkData>(this, new SetModeMessage(this), token, paramsValue: new object[] { modeType, enabled, timeoutMs });
        }

        public Task<DeviceModes> GetModes(CancellationToken token = default)
        {
            return BleManager.Instance.SendMessage<DeviceModes>(this, new ReadModeMessage(this), token);
        }

        internal IObservable<byte> DataReceived { get; set; }

        internal Task Write(byte[] data, CancellationToken token)
        {
            // BleService is null until RegisterService has run.
            ObjectUtils.AssertConnection(this);
            return BleService.Write(data, token);
        }

        public Task<FileTransfer> Upload(FileTransfer.UploadType type, FileTransfer fileTransfer, IProgress<int> progress = null, CancellationToken token = default)
        {
            // Transfers run on the thread pool, and an already cancelled token stops them from
            // starting.
            return Task.Run(() => BleManager.Instance.Upload(this, type, fileTransfer, progress, token), token);
        }

        public Task<FileTransfer> Download(FileTransfer.DownloadType type, FileInfo file = null, IProgress<long> progress = null, CancellationToken token = default)
        {
            return Task.Run(() => BleManager.Instance.Download(this, type, file, progress, token), token);
        }

        internal async Task RegisterService(CancellationToken token)
        {
            // True exactly when the service is freshly discovered here; a reused service passes
            // false.
            bool skipDiscover = BleService == null;
            BleService ??= await IBleService.DiscoverServiceAsync(this, token);
            await BleService.RegisterServiceAsync(token, skipDiscover);
        }

        public Task<WifiSettings> GetWifiSetup(CancellationToken token = default)
        {
            // Passes true as the message parameter.
            return BleManager.Instance.SendMessage<WifiSettings>(this, new WifiSetupMessage(this), token, paramsValue: true);
        }

        public Task<WifiSettings> WriteWifiSetupProcess(WifiSettings settings, bool force, CancellationToken token)
        {
            return BleManager.Instance.WifiSetup(this, settings, force, token);
        }

        public Task<NetworkInfo> GetRealNetworkInfoProcess(CancellationToken token, TimeSpan? timeout = null)
        {
            return BleManager.Instance.GetRealNetworkInfo(this, timeout, token);
        }

        public Task<NetworkScan> ScanForNetworksOneShotProcess(NetworkScan.NetworkScanType type, CancellationToken token)
        {
            return BleManager.Instance.ScanForNetworksOneShot(this, type, token);
        }

        public IObservable<NetworkScan> ScanForNetworksProcess(NetworkScan.NetworkScanType type)
        {
            return BleManager.Instance.ScanForNetworks(this, type);
        }

        internal static bool IsValid(IDevice peripheral)
        {
            try
            {
                // Valid only when the name is non-empty, carries the prefix, and the remainder
                // decodes as base64; any exception during these checks yields false.
                if (!peripheral.Name.IsEmpty() && peripheral.Name.StartsWith(LANVENEX_PREFIX))
                {
                    string str = peripheral.Name;
                    StringExtensions.FromBase64(str[LANVENEX_PREFIX.Length..]);
                    return true;
                }
            }
            catch { }
            return false;
        }

        internal void SignalConnection(Exception e = null)
        {
            Plugin.BLE.Abstractions.Trace.Message($"Device {Name}: {Status}  {e}");
            // Publishes whatever Status currently holds, so calling this overload alone can
            // republish an unchanged state.
            _connSubject.OnNext(new BleConnection(Status, e));
        }

        internal void SignalConnection(BleConnectionStatus nextStatus, Exception e = null, bool allowDuplicate = false)
        {
            // Repeats are dropped unless allowed; for example, a second DISCONNECTED carrying a
            // different error is not published without allowDuplicate.
            if (allowDuplicate || !Status.Equals(nextStatus))
            {
                Status = nextStatus;
                SignalConnection(e);
            }
        }

        internal void RaiseConnectionError(Exception error, bool allowDuplicate = false)
        {
            // Every connection error is reported as a move to DISCONNECTED.
            SignalConnection(BleConnectionStatus.DISCONNECTED, error, allowDuplicate);
        }

        internal void RaiseConnectionError(string error, bool allowDuplicate = false)
        {
           // The message is wrapped with the device id and name so that subscribers can tell which
           // device failed.
           RaiseConnectionError(new DeviceConnectionException(Id, Name, error), allowDuplicate);
        }

        public void Dispose()
        {
            // The service is cleaned up before the peripheral it uses is disposed.
            BleService?.Cleanup();
            BleService = null;

            _peripheral.Dispose();
            _connSubject.Dispose();
        }

        public override bool Equals(object obj)
        {
            // Equality rests only on the peripheral id, matching GetHashCode.
            if (obj is BleDevice dev)
            {
                return Id.Equals(dev.Id);
            }

            return false;
        }

        public override int GetHashCode()
        {
            return 2108858624 + Id.GetHashCode();
        }

        public override string ToString()
        { 
            // Evaluates IdDevice, so it depends on the name holding a decodable board id of at
            // least four bytes.
            return "BleDevice{ "+ $"Name: {Name},"+ $"{nameof(IdDevice)}: {IdDevice},"+$"{nameof(Rssi)}: {Rssi}, "+$"BleService: {BleService?.Name}, "+ $"{nameof(Status)}: {Status}, "+ $" {nameof(LastSeenOn)}: {LastSeenOn:o}" + " }";
        }
    }
}
