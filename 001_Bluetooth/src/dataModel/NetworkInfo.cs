/*
 * Immutable models for network answers. NetworkInfo reports registration, network type, the
 * serving Cell and WifiInfo, SIM readiness and the last transmission state, while NetworkScan
 * lists the cells and Wi-Fi networks a scan found. Cell holds identity numbers and optional signal
 * values, Wifi holds an SSID and RSSI, and WifiInfo adds BSSID, IP data and IP mode to Wifi.
 */
using Bluetooth.utils;

namespace Bluetooth.dataModel
{
    public class NetworkInfo : IBleData
    {
        /// <summary>
        /// ALL has the same value 0 as AUTO, so the two are the same value at run time, and the
        /// enum does not fix which of the two names ToString prints for 0.
        /// </summary>
        public enum NetworkType
        {
            AUTO = 0,
            CELL = 1,
            WIFI = 2,

            /// <summary>Asks for whatever network the device uses, as AUTO does.</summary>
            ALL = AUTO
        }

        /// <summary>
        /// SUCCESS and CONNECTED are aliases of COM_OK (1), so a switch cannot have separate cases
        /// for them, and a value of 1 may print as any of the three names.
        /// </summary>
        public enum TransmissionState
        {
            COM_NOT_OK = 0,
            COM_OK = 1,
            COM_ABSENT = 2,

            /// <summary>The last transmission reached the server: the same state as COM_OK.</summary>
            SUCCESS = COM_OK,
            CONNECTED = COM_OK
        }

        /// <summary>True when the modem is registered to its network.</summary>
        public bool RegistrationState { get; }
        public NetworkType Type { get; }
        public Cell Cell { get; }
        public WifiInfo Wifi { get; }
        public bool SimReady { get; }
        public TransmissionState LastTransmissionState { get; }

        public NetworkInfo(bool registrationState, NetworkType type, Cell cell, WifiInfo wifi, bool simReady,
            TransmissionState lastTransmissionState)
        {
            RegistrationState = registrationState;
            Type = type;
            Cell = cell;
            Wifi = wifi;
            SimReady = simReady;
            LastTransmissionState = lastTransmissionState;
        }

        public override string ToString()
        {
            return ObjectUtils.ToString(this, true);
        }
    }

    public class Cell
    {
        /// <summary>
        /// Values 1 and 3 have no name here, so ToEnum with UNKNOWN as the fallback maps them to
        /// UNKNOWN, while plain ToEnum throws for them.
        /// </summary>
        public enum CellType
        {
            UNKNOWN = 0,
            Cell2G = 2,
            Cell4G = 4,
            Cell5G = 5
        }

        public ushort Mcc { get; }
        public ushort Mnc { get; }
        public ushort Lac { get; }
        public uint Cid { get; }
        /// <summary>Signal strength in dBm; null when unknown.</summary>
        public int? Rssi { get; }
        public CellType Type { get; }
        /// <summary>
        /// Rsrq, Rsrp and Snr default to null in the constructor, so a cell built with only the
        /// first six arguments carries none of them.
        /// </summary>
        public int? Rsrq { get; }
        public int? Rsrp { get; }
        public int? Snr { get; }

        public Cell(ushort mcc, ushort mnc, ushort lac, uint cid, int? rssi, CellType type, int? rsrq = null,
            int? rsrp = null, int? snr = null)
        {
            Mcc = mcc;
            Mnc = mnc;
            Lac = lac;
            Cid = cid;
            Rssi = rssi;
            Type = type;
            Rsrq = rsrq;
            Rsrp = rsrp;
            Snr = snr;
        }

        public override string ToString()
        {
            return ObjectUtils.ToString(this, true);
        }
    }

    public class Wifi
    {
        public string Ssid { get; }
        /// <summary>Signal strength in dBm; null when unknown.</summary>
        public int? Rssi { get; }

        public Wifi(string ssid, int? rssi)
        {
            Ssid = ssid;
            Rssi = rssi;
        }

        /// <summary>
        /// ObjectUtils.ToString uses the runtime type, so a WifiInfo prints as "WifiInfo{...}" with
        /// its own properties and the inherited Ssid and Rssi.
        /// </summary>
        public override string ToString()
        {
            return ObjectUtils.ToString(this, true);
        }
    }

    /// <summary>
    /// The access point a device is connected to.
    /// </summary>
    public class WifiInfo : Wifi
    {
        public string Bssid { get; }
        public IpData Ip { get; }
        public WifiSettings.IpModeType IpMode { get; }

        public WifiInfo(string ssid, int? rssi, string bssid, IpData ip, WifiSettings.IpModeType ipMode)
            : base(ssid, rssi)
        {
            Bssid = bssid;
            Ip = ip;
            IpMode = ipMode;
        }
    }

    public class NetworkScan : IBleData
    {
        public enum NetworkScanType
        {
            CELLS = 0,
            WIFI = 1
        }

        public Cell[] Cells { get; }
        public Wifi[] Wifis { get; }

        public NetworkScan(Cell[] cells, Wifi[] wifis)
        {
            Cells = cells;
            Wifis = wifis;
        }

        public override string ToString()
        {
            return ObjectUtils.ToString(this, true);
        }
    }
}
