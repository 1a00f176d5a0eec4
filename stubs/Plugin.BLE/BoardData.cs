// Stand-in data for the simulated boards around the phone (Plugin.BLE is not served here): what
// each board is and holds at start, read from devices.json. The board ids are the telemetry devices
// that the server stand-in seeds.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Plugin.BLE.Simulation
{
    public class BoardData
    {
        public uint BoardId { get; set; }

        /// <summary>TIO or ESIO.</summary>
        public string Transport { get; set; }

        /// <summary>The board's MTU; 0 on a TIO board without the MTU characteristics.</summary>
        public int Mtu { get; set; }

        public int Rssi { get; set; }
        public string HardwareVersion { get; set; }
        public string BootloaderVersion { get; set; }
        public string FirmwareType { get; set; }
        public int FirmwareBuild { get; set; }
        public string WifiMac { get; set; }
        public string BluetoothMac { get; set; }
        public int Battery { get; set; }
        public uint FreeHeap { get; set; }

        /// <summary>Probe readings in tenths of a kelvin; they drift around these values.</summary>
        public List<int> Probes { get; set; } = new List<int>();

        /// <summary>Its digital inputs (a door switch), read among its diagnostics after the probes.</summary>
        public List<DigitalInputData> DigitalInputs { get; set; } = new List<DigitalInputData>();

        public List<AlarmData> Alarms { get; set; } = new List<AlarmData>();
        public ThermostatData Thermostat { get; set; }
        public CellData Cell { get; set; }
        public List<CellData> Cells { get; set; } = new List<CellData>();
        public List<AccessPointData> AccessPoints { get; set; } = new List<AccessPointData>();
        public List<PropertyData> Properties { get; set; } = new List<PropertyData>();

        /// <summary>The modes the board runs (NETWORK_SCAN, WIFI_SCAN, TRANSMISSION_TEST).</summary>
        public List<string> Modes { get; set; } = new List<string>();

        /// <summary>Entries in the board's log; 0 when it has nothing to download.</summary>
        public int LogEntries { get; set; }

        /// <summary>Public key (SubjectPublicKeyInfo, base64) that uploaded files must be signed with.</summary>
        public string SigningPublicKey { get; set; }

        /// <summary>False for a board not yet powered near the phone: it is found once brought in range.</summary>
        public bool InRange { get; set; } = true;

        /// <summary>Seconds a transmission test, a network scan or a Wi-Fi test takes.</summary>
        public int TestSeconds { get; set; } = 3;

        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            ReadCommentHandling = JsonCommentHandling.Skip
        };

        public static List<BoardData> Load()
        {
            using var stream = typeof(BoardData).Assembly.GetManifestResourceStream("Plugin.BLE.devices.json");
            return JsonSerializer.Deserialize<List<BoardData>>(stream!, Options);
        }
    }

    public class AlarmData
    {
        /// <summary>Null when the alarm has no number.</summary>
        public int? Number { get; set; }
        public ushort Code { get; set; }
        public int MinutesAgo { get; set; }
        public List<ushort> Channels { get; set; } = new List<ushort>();
        public List<ushort> Values { get; set; } = new List<ushort>();
    }

    public class DigitalInputData
    {
        /// <summary>Its place in the board's diagnostics; a place before it that no probe fills reads 0.</summary>
        public int Position { get; set; }

        /// <summary>Read as 1 when open, 0 when closed; a test may open or close it.</summary>
        public bool Open { get; set; }
    }

    public class ThermostatData
    {
        public byte Manufacturer { get; set; }
        public byte Model { get; set; }
    }

    public class CellData
    {
        public ushort Mcc { get; set; }
        public ushort Mnc { get; set; }
        public ushort Lac { get; set; }
        public uint Cid { get; set; }
        public sbyte Rssi { get; set; }

        /// <summary>2, 4 or 5 (the generation).</summary>
        public byte Type { get; set; }
        public sbyte? Rsrq { get; set; }
        public sbyte? Rsrp { get; set; }
        public sbyte? Snr { get; set; }
    }

    public class AccessPointData
    {
        public string Ssid { get; set; }
        public string Password { get; set; }
        public string Bssid { get; set; }
        public sbyte Rssi { get; set; }
    }

    public class PropertyData
    {
        public ushort Id { get; set; }

        /// <summary>INT_8, INT_16, INT_32, UINT_8, UINT_16, UINT_32, BOOL or C_STRING.</summary>
        public string Type { get; set; }

        /// <summary>A number, true/false or a string, as the type says.</summary>
        public JsonElement Value { get; set; }
    }
}
