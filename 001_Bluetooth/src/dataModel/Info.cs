/*
 * Immutable device identity answer: hardware, bootloader and firmware descriptions, the board id,
 * the build number and the Wi-Fi and Bluetooth MACs as strings, printed through
 * ObjectUtils.ToString.
 */
using Bluetooth.utils;

namespace Bluetooth.dataModel
{
    public class Info : IBleData
    {
        public string HardwareVersion { get; }
        public string BootloaderVersion { get; }
        public string BoardId { get; }
        public string FirmwareType { get; }
        public int FirmwareBuild { get; }
        public string WifiMac { get; }
        public string BluetoothMac { get; }

        /// <summary>
        /// firmwareBuild arrives as a ushort and is widened to int, so FirmwareBuild stays between
        /// 0 and 65535.
        /// </summary>
        public Info(string hardwareVersion, string bootloaderVersion, string boardId, string firmwareType,
            ushort firmwareBuild, string wifiMac, string bluetoothMac)
        {
            HardwareVersion = hardwareVersion;
            BootloaderVersion = bootloaderVersion;
            BoardId = boardId;
            FirmwareType = firmwareType;
            FirmwareBuild = firmwareBuild;
            WifiMac = wifiMac;
            BluetoothMac = bluetoothMac;
        }

        public override string ToString()
        {
            return ObjectUtils.ToString(this, true);
        }
    }
}
