using System;
using Bluetooth.utils;
using Plugin.BLE.Abstractions;

namespace Bluetooth
{
    /// <summary>
    /// One scan report: the devices in view, and those just dropped for not being seen lately.
    /// </summary>
    public class BleScan
    {
        public BleDevice[] Found { get; }
        public BleDevice[] Lost { get; }

        public BleScan(BleDevice[] found, BleDevice[] lost)
        {
            Found = found;
            Lost = lost;
        }

        public override string ToString()
        {
            return ObjectUtils.ToString(this, true);
        }
    }

    /// <summary>
    /// How to scan: the platform's scan mode, how long each pass lasts and the pause between
    /// passes, both in seconds.
    /// </summary>
    public class BleScanConfig
    {
        public static readonly BleScanConfig FAST = new BleScanConfig(ScanMode.LowLatency, 5, 1);

        public ScanMode Mode { get; }
        public int Duration { get; }
        public int Delay { get; }

        public BleScanConfig(ScanMode mode, int duration, int delay)
        {
            Mode = mode;
            Duration = duration;
            Delay = delay;
        }

        public override bool Equals(object obj)
        {
            return obj is BleScanConfig other && Mode == other.Mode && Duration == other.Duration &&
                   Delay == other.Delay;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Mode, Duration, Delay);
        }

        public override string ToString()
        {
            return ObjectUtils.ToString(this, true);
        }
    }

    public enum BleConnectionStatus
    {
        CONNECTING,
        CONNECTED,
        DISCONNECTING,
        DISCONNECTED
    }
}
