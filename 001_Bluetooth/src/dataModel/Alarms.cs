/*
 * Immutable models for an alarms answer: Alarms holds the parsed Alarm entries with the raw packet
 * they came from, and each Alarm pairs a code and timestamp with an optional number and arrays of
 * channels and values. Both print their public properties through ObjectUtils.ToString, showing
 * nulls.
 */
using System;
using System.Collections.Generic;
using Bluetooth.utils;

namespace Bluetooth.dataModel
{
    public class Alarm
    {
        /// <summary>Null when the device sent no number.</summary>
        public int? Number { get; }
        public string AlarmCode { get; }
        public DateTime Timestamp { get; }
        public int[] Channels { get; }
        public int[] Values { get; }

        public Alarm(int? number, string alarmCode, DateTime timestamp, int[] channels, int[] values)
        {
            Number = number;
            AlarmCode = alarmCode;
            Timestamp = timestamp;
            Channels = channels;
            Values = values;
        }

        public override string ToString()
        {
            return ObjectUtils.ToString(this, true);
        }
    }

    public class Alarms : IBleData
    {
        public List<Alarm> AlarmList { get; }
        public byte[] RawPacket { get; }

        public Alarms(List<Alarm> alarmList, byte[] rawPacket)
        {
            AlarmList = alarmList;
            RawPacket = rawPacket;
        }

        public override string ToString()
        {
            // RawPacket is excluded from the text, so the printed form shows the parsed list
            // instead of a hex dump of the bytes.
            return ObjectUtils.ToString(this, true, nameof(RawPacket));
        }
    }
}
