/*
 * Immutable answers about a device's settings. DeviceProperties keeps a timestamp, a time zone
 * offset byte and property values keyed by id, each tagged with the StreamUtils.DataType it was
 * read as so a reader knows how to cast the object. DeviceModes maps each mode type to whether it
 * runs, and OkData carries the code of an OK answer. Each prints through ObjectUtils.ToString.
 */
using System;
using System.Collections.Generic;
using Bluetooth.utils;

namespace Bluetooth.dataModel
{
    public class DeviceProperties : IBleData
    {
        public DateTime Timestamp { get; }
        public byte TimeZoneOffset { get; }

        /// <summary>Values by property id, each with the type it was read as.</summary>
        public Dictionary<int, KeyValuePair<StreamUtils.DataType, object>> Properties { get; }
        public byte[] RawPacket { get; }

        /// <summary>
        /// The dictionary is stored by reference, not copied, so later changes to the caller's
        /// dictionary show through Properties.
        /// </summary>
        public DeviceProperties(DateTime timestamp, byte timeZoneOffset,
            Dictionary<int, KeyValuePair<StreamUtils.DataType, object>> properties, byte[] rawPacket)
        {
            Timestamp = timestamp;
            TimeZoneOffset = timeZoneOffset;
            Properties = properties;
            RawPacket = rawPacket;
        }

        public override string ToString()
        {
            return ObjectUtils.ToString(this, true, nameof(RawPacket));
        }
    }

    public class DeviceModes : IBleData
    {
        public enum DeviceModeType : ushort
        {
            NETWORK_SCAN = 1,
            WIFI_SCAN = 2,
            TRANSMISSION_TEST = 3
        }

        /// <summary>Whether each mode the device knows is running.</summary>
        public Dictionary<DeviceModeType, bool> Modes { get; }

        public DeviceModes(Dictionary<DeviceModeType, bool> modes)
        {
            Modes = modes;
        }

        public override string ToString()
        {
            return ObjectUtils.ToString(this, true);
        }
    }

    public class OkData : IBleData
    {
        public enum OkCode : byte
        {
            OK = 0,
            NEXT = 1,
            JUMP = 2
        }

        public OkCode Code { get; }

        /// <summary>
        /// IsOk and IsNext each test a single code, so a JUMP answer makes both false and only Code
        /// tells it apart from the other two.
        /// </summary>
        public bool IsOk => Code == OkCode.OK;
        public bool IsNext => Code == OkCode.NEXT;

        public OkData(OkCode code)
        {
            Code = code;
        }

        public override string ToString()
        {
            return ObjectUtils.ToString(this, true);
        }
    }
}
