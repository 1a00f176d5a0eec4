// Stand-in for a board's firmware (Plugin.BLE and the boards are not here): it reads the frames the
// app writes (board id, code, version, length, payload, protocol version, id, CRC-16) and answers
// each from its own state, in the same format; what it does not know it answers with a KO.
using System;
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace Plugin.BLE.Simulation
{
    public class Board
    {
        #region Protocol

        /// <summary>Message codes; a read's answer is its request's code plus one.</summary>
        public enum Code : byte
        {
            OK = 0x01,
            KO = 0x02,
            DATA = 0x03,
            READ_INFO_REQ = 0x10,
            READ_ALARMS_REQ = 0x12,
            READ_SLAVES_REQ = 0x14,
            READ_DIAGNOSTICS_REQ = 0x16,
            READ_PROPERTIES_REQ = 0x20,
            PROPERTIES_ANS = 0x21,
            WRITE_PROPERTIES_REQ = 0x22,
            READ_MODES_REQ = 0x30,
            WRITE_MODES_REQ = 0x32,
            READ_WIFI_SETUP_REQ = 0x40,
            WRITE_WIFI_SETUP_REQ = 0x42,
            READ_NETWORK_INFO_REQ = 0x50,
            DO_NETWORK_SCAN_REQ = 0x52,
            DO_DOWNLOAD_REQ = 0x60,
            DO_DOWNLOAD_ANS = 0x61,
            DO_UPLOAD_REQ = 0x62
        }

        public enum Error : byte
        {
            UNSUPPORTED_MESSAGE_CODE = 1,
            UNSUPPORTED_MESSAGE_VER = 2,
            ILLEGAL_INPUT = 4,
            CORRUPTED_MESSAGE = 5,
            BUSY = 6,
            RESOURCE_NOT_FOUND = 8,
            INVALID_SIGNATURE = 9,
            INVALID_HASH_TYPE = 16
        }

        public enum Mode : ushort
        {
            NETWORK_SCAN = 1,
            WIFI_SCAN = 2,
            TRANSMISSION_TEST = 3
        }

        private enum WifiStatus : byte
        {
            OK = 0,
            ERROR = 1,
            SETUP_FORCED = 2,
            IN_PROGRESS = 3,
            NEVER_DONE = 4
        }

        private const byte OK_OK = 0;
        private const byte OK_NEXT = 1;
        private const byte OK_JUMP = 2;
        private const byte HASH_SHA256 = 1;
        private const byte HASH_SHA512 = 2;
        private const byte SIGNATURE_P256_SHA256 = 1;
        private const byte NETWORK_CELL = 1;
        private const byte NETWORK_WIFI = 2;
        private const byte SCAN_CELLS = 0;
        private const byte TRANSMISSION_NOT_OK = 0;
        private const byte TRANSMISSION_OK = 1;
        private const byte WIFI_AP_NOT_FOUND = 3;
        private const byte WIFI_WRONG_PASSWORD = 2;

        private const int HEADER_LENGTH = 8;
        private const int TAIL_LENGTH = 4;
        private const int MAX_PAYLOAD = 1024;
        private const ushort UPLOAD_CHUNK = 240;

        /// <summary>FileTransfer.UploadType.FwUpdate (a thermostat configuration, 1, is only kept).</summary>
        private const byte UPLOAD_FIRMWARE = 0;
        private const int DOWNLOAD_CHUNK = 200;

        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        #endregion

        private readonly BoardData _data;
        private readonly byte[] _boardId;
        private readonly ECDsa _deviceKey = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        private readonly List<byte> _frameBuffer = new List<byte>();
        private readonly SemaphoreSlim _sendLock = new SemaphoreSlim(1, 1);
        private readonly ConcurrentQueue<Code> _received = new ConcurrentQueue<Code>();
        private readonly Dictionary<ushort, (string Type, byte[] Raw)> _properties;
        private readonly Dictionary<Mode, bool> _modes;
        private readonly Dictionary<Mode, CancellationTokenSource> _modeTimers = new Dictionary<Mode, CancellationTokenSource>();
        private readonly Dictionary<byte, byte[]> _uploaded = new Dictionary<byte, byte[]>();
        private readonly DateTime _started = DateTime.UtcNow;
        private readonly object _state = new object();

        private Transport _transport;
        private Channel<byte[]> _incoming;
        private CancellationTokenSource _linkCts;
        private CancellationTokenSource _downloadCts;
        private Upload _upload;

        /// <summary>The firmware received whole and checked, which the board runs after its reboot.</summary>
        private (string Type, int Build)? _pendingFirmware;

        private byte _lastTransmission;
        private bool _cellsScanned;
        private bool _wifisScanned;

        private string _wifiSsid = "";
        private byte[] _wifiPskHash = new byte[32];
        private byte _wifiIpMode;
        private byte[] _wifiIp = new byte[12];
        private WifiStatus _wifiStatus = WifiStatus.NEVER_DONE;
        private ushort _wifiError;
        private AccessPointData _wifiConnected;

        internal Board(BoardData data, byte[] boardId)
        {
            _data = data;
            _boardId = boardId;
            FirmwareType = data.FirmwareType;
            FirmwareBuild = data.FirmwareBuild;
            _lastTransmission = data.Cell != null ? TRANSMISSION_OK : TRANSMISSION_NOT_OK;
            _properties = data.Properties.ToDictionary(p => p.Id, p => (p.Type, Encode(p.Type, p.Value)));
            _modes = data.Modes.ToDictionary(Enum.Parse<Mode>, _ => false);
            Log = BuildLog(data);
        }

        #region Controls

        public uint BoardId => _data.BoardId;
        public string FirmwareType { get; private set; }
        public int FirmwareBuild { get; private set; }

        /// <summary>What the board would send when its log is downloaded.</summary>
        public byte[] Log { get; set; }

        /// <summary>A muted board reads frames but answers none.</summary>
        public bool Mute { get; set; }

        /// <summary>Until then the board answers every request with KO BUSY.</summary>
        public DateTime BusyUntil { get; set; } = DateTime.MinValue;

        /// <summary>How many of the next answers go out with a damaged CRC.</summary>
        public int CorruptAnswers { get; set; }

        /// <summary>The board ends its next log downloads with a hash that does not match.</summary>
        public bool CorruptLogHash { get; set; }

        /// <summary>The codes of the requests received so far, in order.</summary>
        public IReadOnlyList<Code> Received => _received.ToArray();

        public bool IsModeOn(Mode mode)
        {
            lock (_state)
                return _modes.GetValueOrDefault(mode);
        }

        /// <summary>The last file of this upload type the board received whole, or null.</summary>
        public byte[] Uploaded(byte uploadType)
        {
            lock (_state)
                return _uploaded.TryGetValue(uploadType, out var file) ? file : null;
        }

        /// <summary>The board's switches, as it reads them now.</summary>
        public IReadOnlyList<DigitalInputData> DigitalInputs => _data.DigitalInputs;

        public byte[] Property(ushort id)
        {
            lock (_state)
                return _properties.TryGetValue(id, out var p) ? p.Raw : null;
        }

        #endregion

        #region Link

        internal void Start(Transport transport)
        {
            _transport = transport;
            _linkCts = new CancellationTokenSource();
            _incoming = Channel.CreateUnbounded<byte[]>(new UnboundedChannelOptions { SingleReader = true });
            lock (_frameBuffer)
                _frameBuffer.Clear();
            var token = _linkCts.Token;
            var reader = _incoming.Reader;
            Task.Run(() => ReadLoop(reader, token));
        }

        /// <summary>
        /// The link is gone. A board that received a firmware image of its own type reboots into
        /// it now: FirmwareType and FirmwareBuild (READ_INFO) become those of the image.
        /// </summary>
        internal void Stop()
        {
            lock (_state)
            {
                if (_pendingFirmware is { } firmware)
                {
                    FirmwareType = firmware.Type;
                    FirmwareBuild = firmware.Build;
                    _pendingFirmware = null;
                }
            }
            _linkCts?.Cancel();
            _downloadCts?.Cancel();
            _incoming?.Writer.TryComplete();
        }

        internal void Receive(byte[] data)
        {
            _incoming?.Writer.TryWrite(data);
        }

        private async Task ReadLoop(ChannelReader<byte[]> reader, CancellationToken token)
        {
            try
            {
                await foreach (var chunk in reader.ReadAllAsync(token))
                {
                    foreach (var b in chunk)
                    {
                        var frame = Feed(b);
                        if (frame != null)
                            await Handle(frame, token);
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // The link went down.
            }
        }

        /// <returns>a whole frame addressed to this board, once its last byte is in</returns>
        private Frame Feed(byte b)
        {
            lock (_frameBuffer)
            {
                _frameBuffer.Add(b);
                while (true)
                {
                    // Drops bytes until the buffer starts with this board's id.
                    while (_frameBuffer.Count > 0 &&
                           Enumerable.Range(0, Math.Min(4, _frameBuffer.Count)).Any(i => _frameBuffer[i] != _boardId[i]))
                        _frameBuffer.RemoveAt(0);

                    if (_frameBuffer.Count < HEADER_LENGTH)
                        return null;

                    var length = (_frameBuffer[6] << 8) | _frameBuffer[7];
                    if (length > MAX_PAYLOAD)
                    {
                        _frameBuffer.RemoveAt(0);
                        continue;
                    }

                    if (_frameBuffer.Count < HEADER_LENGTH + length + TAIL_LENGTH)
                        return null;

                    var bytes = _frameBuffer.GetRange(0, HEADER_LENGTH + length + TAIL_LENGTH).ToArray();
                    _frameBuffer.RemoveRange(0, bytes.Length);
                    return new Frame(bytes);
                }
            }
        }

        #endregion

        #region Answers

        private async Task Handle(Frame frame, CancellationToken token)
        {
            _received.Enqueue(frame.Code);
            if (Mute)
                return;

            if (!frame.CrcOk)
            {
                await Ko(frame, Error.CORRUPTED_MESSAGE, token);
                return;
            }

            if (DateTime.UtcNow < BusyUntil && frame.Code != Code.KO)
            {
                await Ko(frame, Error.BUSY, token);
                return;
            }

            var maxVersion = frame.Code == Code.READ_NETWORK_INFO_REQ ? 1 : 0;
            if (frame.Version > maxVersion)
            {
                await Ko(frame, Error.UNSUPPORTED_MESSAGE_VER, token);
                return;
            }

            var request = new PayloadReader(frame.Payload);
            try
            {
                switch (frame.Code)
                {
                    case Code.READ_INFO_REQ:
                        await Answer(frame, 1, InfoPayload(), token);
                        break;
                    case Code.READ_ALARMS_REQ:
                        await Answer(frame, 2, AlarmsPayload(), token);
                        break;
                    case Code.READ_SLAVES_REQ:
                        await Answer(frame, 0, SlavesPayload(), token);
                        break;
                    case Code.READ_DIAGNOSTICS_REQ:
                        await Answer(frame, 2, DiagnosticsPayload(), token);
                        break;
                    case Code.READ_NETWORK_INFO_REQ:
                        var networkType = frame.Version == 1 ? request.U8() : (byte)0;
                        var info = NetworkInfoPayload(networkType);
                        if (info == null)
                            await Ko(frame, Error.RESOURCE_NOT_FOUND, token);
                        else
                            await Answer(frame, 1, info, token);
                        break;
                    case Code.DO_NETWORK_SCAN_REQ:
                        await Answer(frame, 0, NetworkScanPayload(request.U8()), token);
                        break;
                    case Code.READ_MODES_REQ:
                        await Answer(frame, 0, ModesPayload(), token);
                        break;
                    case Code.WRITE_MODES_REQ:
                        if (!SetMode(request))
                            await Ko(frame, Error.ILLEGAL_INPUT, token);
                        else
                            await Ok(frame, OK_OK, token);
                        break;
                    case Code.READ_WIFI_SETUP_REQ:
                        await Answer(frame, 0, WifiSetupPayload(request.Bool()), token);
                        break;
                    case Code.WRITE_WIFI_SETUP_REQ:
                        WriteWifiSetup(request);
                        await Ok(frame, OK_OK, token);
                        break;
                    case Code.READ_PROPERTIES_REQ:
                        await Answer(frame, 2, PropertiesPayload(ReadPropertyIds(request)), token);
                        break;
                    case Code.WRITE_PROPERTIES_REQ:
                        var written = WriteProperties(request);
                        if (written == null)
                            await Ko(frame, Error.ILLEGAL_INPUT, token);
                        else
                            await Answer(frame, Code.PROPERTIES_ANS, 2, PropertiesPayload(written), token);
                        break;
                    case Code.DO_UPLOAD_REQ:
                        await StartUpload(frame, request, token);
                        break;
                    case Code.DATA:
                        await UploadData(frame, frame.Payload, token);
                        break;
                    case Code.OK:
                        if (request.U8() != OK_JUMP)
                            await Ko(frame, Error.ILLEGAL_INPUT, token);
                        else
                            await UploadJump(frame, request.U32(), token);
                        break;
                    case Code.DO_DOWNLOAD_REQ:
                        StartDownload(frame, request.U8());
                        break;
                    case Code.KO:
                        // The app gives up the transfer in progress.
                        _downloadCts?.Cancel();
                        lock (_state)
                            _upload = null;
                        break;
                    default:
                        await Ko(frame, Error.UNSUPPORTED_MESSAGE_CODE, token);
                        break;
                }
            }
            catch (EndOfStreamException)
            {
                await Ko(frame, Error.ILLEGAL_INPUT, token);
            }
        }

        private byte[] InfoPayload()
        {
            var p = new PayloadWriter();
            p.OptString(_data.HardwareVersion);
            p.OptString(_data.BootloaderVersion);
            p.String(FirmwareType);
            p.U16((ushort)FirmwareBuild);
            p.OptMac(_data.WifiMac);
            p.OptMac(_data.BluetoothMac);
            return p.ToArray();
        }

        private byte[] AlarmsPayload()
        {
            var p = new PayloadWriter();
            p.U8((byte)_data.Alarms.Count);
            foreach (var alarm in _data.Alarms)
            {
                p.U8((byte)(alarm.Number ?? 255));
                p.U16(alarm.Code);
                p.Date(_started.AddMinutes(-alarm.MinutesAgo));
                p.U16Array(alarm.Channels);
                p.U16Array(alarm.Values);
            }
            return p.ToArray();
        }

        private byte[] SlavesPayload()
        {
            var thermostat = _data.Thermostat;
            return thermostat == null
                ? new byte[] { 0 }
                : new byte[] { 1, thermostat.Manufacturer, thermostat.Model };
        }

        /// <summary>
        /// Each probe drifts a few tenths of a degree around its value over a minute; each digital
        /// input reads at its own position.
        /// </summary>
        private byte[] DiagnosticsPayload()
        {
            var seconds = (DateTime.UtcNow - _started).TotalSeconds;
            var p = new PayloadWriter();
            p.Date(DateTime.UtcNow);
            p.U8((byte)_data.Battery);
            var values = _data.Probes.Select((probe, i) => probe + (int)Math.Round(4 * Math.Sin(seconds * Math.PI / 30 + i))).ToList();
            foreach (var input in _data.DigitalInputs)
            {
                while (values.Count <= input.Position)
                    values.Add(0);
                values[input.Position] = input.Open ? 1 : 0;
            }
            p.U8((byte)(values.Count + 1));
            p.U32(_data.FreeHeap);
            values.ForEach(v => p.U16((ushort)v));
            return p.ToArray();
        }

        /// <returns>null when the board has no network of the asked type</returns>
        private byte[] NetworkInfoPayload(byte type)
        {
            AccessPointData wifi;
            byte transmission;
            lock (_state)
            {
                wifi = _wifiConnected;
                transmission = _lastTransmission;
            }

            var cell = _data.Cell;
            var useWifi = type == NETWORK_WIFI || (type != NETWORK_CELL && wifi != null);
            if (useWifi ? wifi == null : cell == null)
                return null;

            var p = new PayloadWriter();
            p.Bool(cell != null);
            p.I8(useWifi ? wifi.Rssi : cell.Rssi);
            p.Bool(cell != null);
            p.U8(transmission);
            p.U8(useWifi ? NETWORK_WIFI : NETWORK_CELL);
            if (useWifi)
            {
                p.String(wifi.Ssid);
                p.Mac(wifi.Bssid);
                lock (_state)
                {
                    p.Bytes(_wifiIp);
                    p.U8(_wifiIpMode);
                }
            }
            else
            {
                WriteCell(p, cell, false);
            }
            return p.ToArray();
        }

        private static void WriteCell(PayloadWriter p, CellData cell, bool withStrength)
        {
            p.U16(cell.Mcc);
            p.U16(cell.Mnc);
            p.U16(cell.Lac);
            p.U32(cell.Cid);
            if (withStrength)
                p.I8(cell.Rssi);
            p.U8(cell.Type);
            p.OptI8(cell.Rsrq);
            p.OptI8(cell.Rsrp);
            p.OptI8(cell.Snr);
        }

        /// <summary>What the last scan of that kind found; nothing before a scan has run.</summary>
        private byte[] NetworkScanPayload(byte type)
        {
            bool scanned;
            lock (_state)
                scanned = type == SCAN_CELLS ? _cellsScanned : _wifisScanned;

            var cells = type == SCAN_CELLS && scanned ? _data.Cells : new List<CellData>();
            var wifis = type != SCAN_CELLS && scanned ? _data.AccessPoints : new List<AccessPointData>();

            var p = new PayloadWriter();
            p.U8((byte)cells.Count);
            foreach (var cell in cells)
                WriteCell(p, cell, true);
            p.U8((byte)wifis.Count);
            foreach (var wifi in wifis)
            {
                p.String(wifi.Ssid);
                p.I8(wifi.Rssi);
            }
            return p.ToArray();
        }

        private byte[] ModesPayload()
        {
            var p = new PayloadWriter();
            lock (_state)
            {
                p.U8((byte)_modes.Count);
                foreach (var (mode, on) in _modes)
                {
                    p.U16((ushort)mode);
                    p.Bool(on);
                }
            }
            return p.ToArray();
        }

        /// <summary>
        /// A test or scan runs TestSeconds, then yields its result; a scan started with a time
        /// (ms) stays on that long, rescanning, unless it is switched off first.
        /// </summary>
        private bool SetMode(PayloadReader request)
        {
            var mode = (Mode)request.U16();
            var enabled = request.Bool();
            var value = request.U32();
            lock (_state)
            {
                if (!_modes.ContainsKey(mode))
                    return false;

                if (_modeTimers.Remove(mode, out var running))
                    running.Cancel();

                _modes[mode] = enabled;
                if (!enabled)
                    return true;

                var cts = new CancellationTokenSource();
                _modeTimers[mode] = cts;
                var testTime = TimeSpan.FromSeconds(_data.TestSeconds);
                var onTime = value > 0 && mode != Mode.TRANSMISSION_TEST
                    ? TimeSpan.FromMilliseconds(Math.Max(value, testTime.TotalMilliseconds))
                    : testTime;
                Task.Run(() => RunMode(mode, testTime, onTime, cts.Token));
            }
            return true;
        }

        private async Task RunMode(Mode mode, TimeSpan testTime, TimeSpan onTime, CancellationToken token)
        {
            try
            {
                await Task.Delay(testTime, token);
                lock (_state)
                {
                    switch (mode)
                    {
                        case Mode.TRANSMISSION_TEST:
                            _lastTransmission = _data.Cell != null || _wifiConnected != null
                                ? TRANSMISSION_OK
                                : TRANSMISSION_NOT_OK;
                            break;
                        case Mode.NETWORK_SCAN:
                            _cellsScanned = true;
                            break;
                        case Mode.WIFI_SCAN:
                            _wifisScanned = true;
                            break;
                    }
                }

                await Task.Delay(onTime - testTime, token);
                lock (_state)
                {
                    _modes[mode] = false;
                    _modeTimers.Remove(mode);
                }
            }
            catch (OperationCanceledException)
            {
                // Switched off or restarted.
            }
        }

        private byte[] WifiSetupPayload(bool lastSetup)
        {
            var p = new PayloadWriter();
            lock (_state)
            {
                p.String(_wifiSsid);
                p.Bytes(_wifiPskHash);
                p.U8(_wifiIpMode);
                if (_wifiIpMode != 0)
                    p.Bytes(_wifiIp);
                if (!lastSetup)
                {
                    p.U8((byte)_wifiStatus);
                    if (_wifiStatus == WifiStatus.ERROR)
                        p.U16(_wifiError);
                }
            }
            return p.ToArray();
        }

        /// <summary>
        /// Keeps the settings; unless forced, the board then tries the access point for
        /// TestSeconds and reports whether it connected.
        /// </summary>
        private void WriteWifiSetup(PayloadReader request)
        {
            var ssid = request.String();
            var password = request.String();
            var ipMode = request.U8();
            var ip = ipMode != 0 ? request.Bytes(12) : null;
            var force = request.Bool();

            lock (_state)
            {
                _wifiSsid = ssid;
                _wifiPskHash = SHA256.HashData(Encoding.UTF8.GetBytes(password));
                _wifiIpMode = ipMode;
                _wifiIp = ip ?? new byte[12];
                _wifiConnected = null;
                _wifiStatus = force ? WifiStatus.SETUP_FORCED : WifiStatus.IN_PROGRESS;
            }

            if (force)
                return;

            Task.Run(async () =>
            {
                await Task.Delay(TimeSpan.FromSeconds(_data.TestSeconds));
                lock (_state)
                {
                    if (_wifiSsid != ssid)
                        return;

                    var ap = _data.AccessPoints.FirstOrDefault(a => a.Ssid == ssid);
                    if (ap == null || ap.Password != password)
                    {
                        _wifiStatus = WifiStatus.ERROR;
                        _wifiError = ap == null ? WIFI_AP_NOT_FOUND : WIFI_WRONG_PASSWORD;
                        return;
                    }

                    _wifiStatus = WifiStatus.OK;
                    _wifiConnected = ap;
                    if (ipMode == 0)
                        _wifiIp = new byte[] { 192, 168, 1, 50, 255, 255, 255, 0, 192, 168, 1, 1 };
                }
            });
        }

        /// <returns>the asked ids; null asks for all</returns>
        private static List<ushort> ReadPropertyIds(PayloadReader request)
        {
            if (request.Remaining == 1 && request.Peek() == 0)
                return null;

            var count = request.U16();
            return Enumerable.Range(0, count).Select(_ => request.U16()).ToList();
        }

        /// <returns>the ids written, or null when a value does not fit its property</returns>
        private List<ushort> WriteProperties(PayloadReader request)
        {
            var count = request.U16();
            var values = new List<(ushort Id, byte[] Raw)>();
            for (var i = 0; i < count; i++)
            {
                var id = request.U16();
                values.Add((id, request.Bytes(request.U8())));
            }

            lock (_state)
            {
                foreach (var (id, raw) in values)
                {
                    if (!_properties.TryGetValue(id, out var property))
                        return null;
                    var width = Width(property.Type);
                    if (width >= 0 && raw.Length != width)
                        return null;
                }

                foreach (var (id, raw) in values)
                    _properties[id] = (_properties[id].Type, raw);
            }
            return values.Select(v => v.Id).ToList();
        }

        /// <summary>Each asked id the board has, with its value.</summary>
        private byte[] PropertiesPayload(List<ushort> ids)
        {
            var p = new PayloadWriter();
            p.Date(DateTime.UtcNow);
            p.U8(0);
            lock (_state)
            {
                var known = (ids ?? _properties.Keys.ToList()).Where(_properties.ContainsKey).ToList();
                p.U16((ushort)known.Count);
                foreach (var id in known)
                {
                    p.U16(id);
                    p.U8((byte)_properties[id].Raw.Length);
                    p.Bytes(_properties[id].Raw);
                }
            }
            return p.ToArray();
        }

        #endregion

        #region Upload

        private class Upload
        {
            public byte Type;
            public byte HashType;
            public byte[] Hash;
            public byte[] Content;
            public int Pointer;
        }

        /// <summary>
        /// Takes a file only with a known hash and a P-256 signature of that hash made with the key
        /// the board trusts.
        /// </summary>
        private async Task StartUpload(Frame frame, PayloadReader request, CancellationToken token)
        {
            var type = request.U8();
            var size = request.U32();
            var hashType = request.U8();
            if (hashType != HASH_SHA256 && hashType != HASH_SHA512)
            {
                await Ko(frame, Error.INVALID_HASH_TYPE, token, HASH_SHA256);
                return;
            }

            var hash = request.Bytes(hashType == HASH_SHA256 ? 32 : 64);
            var signed = request.Remaining > 0;
            var signatureType = signed ? request.U8() : (byte)0;
            var signature = signed ? request.Bytes(64) : null;
            if (!signed || !VerifySignature(hash, signature))
            {
                await Ko(frame, Error.INVALID_SIGNATURE, token, SIGNATURE_P256_SHA256);
                return;
            }

            lock (_state)
                _upload = new Upload { Type = type, HashType = hashType, Hash = hash, Content = new byte[size] };

            var p = new PayloadWriter();
            p.U16(UPLOAD_CHUNK);
            p.U32(0);
            await Answer(frame, Code.DO_UPLOAD_REQ + 1, 0, p.ToArray(), token);
        }

        private bool VerifySignature(byte[] hash, byte[] signature)
        {
            if (string.IsNullOrEmpty(_data.SigningPublicKey))
                return false;

            using var key = ECDsa.Create();
            key.ImportSubjectPublicKeyInfo(Convert.FromBase64String(_data.SigningPublicKey), out _);
            return key.VerifyHash(hash, signature, DSASignatureFormat.IeeeP1363FixedFieldConcatenation);
        }

        private async Task UploadData(Frame frame, byte[] data, CancellationToken token)
        {
            Upload upload;
            lock (_state)
            {
                upload = _upload;
                if (upload != null && upload.Pointer + data.Length <= upload.Content.Length)
                {
                    Array.Copy(data, 0, upload.Content, upload.Pointer, data.Length);
                    upload.Pointer += data.Length;
                }
                else
                {
                    upload = null;
                }
            }

            if (upload == null)
                await Ko(frame, Error.ILLEGAL_INPUT, token);
            else
                await Ok(frame, Finish(upload), token);
        }

        /// <summary>The skipped bytes are erased flash: 0xFF.</summary>
        private async Task UploadJump(Frame frame, uint offset, CancellationToken token)
        {
            Upload upload;
            lock (_state)
            {
                upload = _upload;
                if (upload != null && offset >= upload.Pointer && offset <= upload.Content.Length)
                {
                    Array.Fill(upload.Content, (byte)0xFF, upload.Pointer, (int)offset - upload.Pointer);
                    upload.Pointer = (int)offset;
                }
                else
                {
                    upload = null;
                }
            }

            if (upload == null)
                await Ko(frame, Error.ILLEGAL_INPUT, token);
            else
                await Ok(frame, Finish(upload), token);
        }

        /// <returns>NEXT while bytes are missing or when the whole file does not match its hash; OK
        /// once it does, and the file is kept</returns>
        private byte Finish(Upload upload)
        {
            if (upload.Pointer < upload.Content.Length)
                return OK_NEXT;

            var hash = upload.HashType == HASH_SHA256
                ? SHA256.HashData(upload.Content)
                : SHA512.HashData(upload.Content);
            lock (_state)
            {
                _upload = null;
                if (!hash.SequenceEqual(upload.Hash))
                    return OK_NEXT;

                _uploaded[upload.Type] = upload.Content;
                if (upload.Type == UPLOAD_FIRMWARE)
                    _pendingFirmware = FirmwareHeader(upload.Content) is { } header && header.Type == FirmwareType
                        ? header
                        : null;
            }
            return OK_OK;
        }

        /// <summary>
        /// The first line of a firmware image, "&lt;firmwareType&gt; &lt;build&gt;\n" (as the server
        /// makes them), or null when the image does not start with one.
        /// </summary>
        private static (string Type, int Build)? FirmwareHeader(byte[] image)
        {
            var end = Array.IndexOf(image, (byte)'\n', 0, Math.Min(image.Length, 64));
            if (end <= 0)
                return null;
            var line = image.Take(end).ToArray();
            if (line.Any(b => b < 0x20 || b > 0x7E))
                return null;
            var parts = Encoding.ASCII.GetString(line).Split(' ');
            return parts.Length == 2 && parts[0].Length > 0 && int.TryParse(parts[1], System.Globalization.NumberStyles.None,
                System.Globalization.CultureInfo.InvariantCulture, out var build) && build <= ushort.MaxValue
                ? (parts[0], build)
                : null;
        }

        #endregion

        #region Download

        /// <summary>
        /// Sends the log in DATA frames numbered from the request's id on, then the end frame with
        /// the log's hash and the board's signature of it.
        /// </summary>
        private void StartDownload(Frame frame, byte type)
        {
            _downloadCts?.Cancel();
            var cts = CancellationTokenSource.CreateLinkedTokenSource(_linkCts.Token);
            _downloadCts = cts;
            var log = Log;
            var corrupt = CorruptLogHash;

            Task.Run(async () =>
            {
                try
                {
                    if (type != 0 || log == null || log.Length == 0)
                    {
                        await Ko(frame, Error.RESOURCE_NOT_FOUND, cts.Token);
                        return;
                    }

                    var id = frame.Id;
                    foreach (var chunk in log.Chunk(DOWNLOAD_CHUNK))
                    {
                        await Send(Frame.Compose(_boardId, Code.DATA, 0, chunk, id), cts.Token);
                        id = NextId(id);
                    }

                    var hash = SHA256.HashData(corrupt ? log.Reverse().ToArray() : log);
                    var p = new PayloadWriter();
                    p.U8(HASH_SHA256);
                    p.Bytes(hash);
                    p.U8(SIGNATURE_P256_SHA256);
                    p.Bytes(_deviceKey.SignHash(hash, DSASignatureFormat.IeeeP1363FixedFieldConcatenation));
                    await Send(Frame.Compose(_boardId, Code.DO_DOWNLOAD_ANS, 0, p.ToArray(), id), cts.Token);
                }
                catch (OperationCanceledException)
                {
                    // Aborted by the app or the link.
                }
            });
        }

        private static byte NextId(byte id)
        {
            id++;
            return id == 0xFF ? (byte)0 : id;
        }

        private static byte[] BuildLog(BoardData data)
        {
            var log = new StringBuilder();
            var start = new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            for (var i = 0; i < data.LogEntries; i++)
            {
                var probe = data.Probes.Count > 0 ? data.Probes[i % data.Probes.Count] : 0;
                log.Append($"{start.AddMinutes(15 * i):yyyy-MM-ddTHH:mm:ss} board {data.BoardId} entry {i} probe {probe}\n");
            }
            return Encoding.ASCII.GetBytes(log.ToString());
        }

        #endregion

        #region Frames

        private Task Answer(Frame query, byte version, byte[] payload, CancellationToken token) =>
            Answer(query, query.Code + 1, version, payload, token);

        private Task Answer(Frame query, Code code, byte version, byte[] payload, CancellationToken token)
        {
            var frame = Frame.Compose(_boardId, code, version, payload, query.Id);
            if (CorruptAnswers > 0)
            {
                CorruptAnswers--;
                frame[^1] ^= 0xFF;
            }
            return Send(frame, token);
        }

        private Task Ok(Frame query, byte okCode, CancellationToken token) =>
            Answer(query, Code.OK, 0, new[] { okCode }, token);

        private Task Ko(Frame query, Error error, CancellationToken token, byte? extra = null)
        {
            var p = new PayloadWriter();
            p.U8((byte)error);
            p.U8((byte)query.Code);
            p.U8(query.Version);
            p.OptString(null);
            if (extra.HasValue)
                p.U8(extra.Value);
            return Answer(query, Code.KO, 0, p.ToArray(), token);
        }

        private async Task Send(byte[] frame, CancellationToken token)
        {
            await _sendLock.WaitAsync(token);
            try
            {
                await _transport.Send(frame, token);
            }
            finally
            {
                _sendLock.Release();
            }
        }

        private class Frame
        {
            public Code Code { get; }
            public byte Version { get; }
            public byte[] Payload { get; }
            public byte Id { get; }
            public bool CrcOk { get; }

            public Frame(byte[] bytes)
            {
                Code = (Code)bytes[4];
                Version = bytes[5];
                Payload = bytes[HEADER_LENGTH..^TAIL_LENGTH];
                Id = bytes[^3];
                CrcOk = Crc(bytes[..^2]).SequenceEqual(bytes[^2..]);
            }

            public static byte[] Compose(byte[] boardId, Code code, byte version, byte[] payload, byte id)
            {
                var frame = new List<byte>(boardId) { (byte)code, version, (byte)(payload.Length >> 8), (byte)payload.Length };
                frame.AddRange(payload);
                frame.Add(0);
                frame.Add(id);
                frame.AddRange(Crc(frame.ToArray()));
                return frame.ToArray();
            }

            /// <summary>CRC-16, polynomial 0x1021 from 0xFFFF, most significant byte first.</summary>
            private static byte[] Crc(byte[] data)
            {
                ushort crc = 0xFFFF;
                foreach (var b in data)
                {
                    crc ^= (ushort)(b << 8);
                    for (var i = 0; i < 8; i++)
                        crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
                }
                return new[] { (byte)(crc >> 8), (byte)crc };
            }
        }

        private class PayloadReader
        {
            private readonly byte[] _data;
            private int _position;

            public PayloadReader(byte[] data) => _data = data;

            public int Remaining => _data.Length - _position;

            public byte Peek() => _data[_position];

            public byte[] Bytes(int count)
            {
                if (count > Remaining)
                    throw new EndOfStreamException();
                var bytes = _data[_position..(_position + count)];
                _position += count;
                return bytes;
            }

            public byte U8() => Bytes(1)[0];
            public bool Bool() => U8() != 0;
            public ushort U16() => BinaryPrimitives.ReadUInt16BigEndian(Bytes(2));
            public uint U32() => BinaryPrimitives.ReadUInt32BigEndian(Bytes(4));

            public string String()
            {
                var end = Array.IndexOf(_data, (byte)0, _position);
                if (end < 0)
                    throw new EndOfStreamException();
                var text = Encoding.UTF8.GetString(_data, _position, end - _position);
                _position = end + 1;
                return text;
            }
        }

        private class PayloadWriter
        {
            private readonly MemoryStream _stream = new MemoryStream();

            public void Bytes(byte[] bytes) => _stream.Write(bytes);
            public void U8(byte value) => _stream.WriteByte(value);
            public void I8(sbyte value) => U8((byte)value);
            public void Bool(bool value) => U8((byte)(value ? 1 : 0));

            public void U16(ushort value)
            {
                var bytes = new byte[2];
                BinaryPrimitives.WriteUInt16BigEndian(bytes, value);
                Bytes(bytes);
            }

            public void U32(uint value)
            {
                var bytes = new byte[4];
                BinaryPrimitives.WriteUInt32BigEndian(bytes, value);
                Bytes(bytes);
            }

            public void Date(DateTime utc) => U32((uint)(utc - Epoch).TotalSeconds);

            public void String(string value)
            {
                Bytes(Encoding.UTF8.GetBytes(value));
                U8(0);
            }

            public void OptString(string value)
            {
                Bool(value != null);
                if (value != null)
                    String(value);
            }

            public void OptI8(sbyte? value)
            {
                Bool(value.HasValue);
                if (value.HasValue)
                    I8(value.Value);
            }

            public void Mac(string mac) => Bytes(mac.Split(':').Select(h => Convert.ToByte(h, 16)).ToArray());

            public void OptMac(string mac)
            {
                Bool(mac != null);
                if (mac != null)
                    Mac(mac);
            }

            public void U16Array(List<ushort> values)
            {
                U8((byte)values.Count);
                values.ForEach(U16);
            }

            public byte[] ToArray() => _stream.ToArray();
        }

        /// <returns>the byte count of a value of the type; -1 when it varies</returns>
        private static int Width(string type) => type switch
        {
            "INT_8" or "UINT_8" or "BOOL" => 1,
            "INT_16" or "UINT_16" => 2,
            "INT_32" or "UINT_32" => 4,
            "C_STRING" => -1,
            _ => throw new ArgumentOutOfRangeException(nameof(type), type, null)
        };

        private static byte[] Encode(string type, JsonElement value)
        {
            var bytes = new byte[Math.Max(Width(type), 0)];
            switch (type)
            {
                case "INT_8":
                case "UINT_8":
                    bytes[0] = (byte)value.GetInt32();
                    break;
                case "BOOL":
                    bytes[0] = (byte)(value.GetBoolean() ? 1 : 0);
                    break;
                case "INT_16":
                case "UINT_16":
                    BinaryPrimitives.WriteUInt16BigEndian(bytes, (ushort)value.GetInt32());
                    break;
                case "INT_32":
                case "UINT_32":
                    BinaryPrimitives.WriteUInt32BigEndian(bytes, (uint)value.GetInt64());
                    break;
                case "C_STRING":
                    bytes = Encoding.ASCII.GetBytes(value.GetString() ?? "");
                    break;
            }
            return bytes;
        }

        #endregion
    }
}
