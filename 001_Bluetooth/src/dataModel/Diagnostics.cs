/*
 * Immutable diagnostics answer: a timestamp, battery level, free heap size and a list of
 * diagnostic ints read by position, printed through ObjectUtils.ToString.
 */
using System;
using System.Collections.Generic;
using Bluetooth.utils;

namespace Bluetooth.dataModel
{
    public class Diagnostics : IBleData
    {
        public DateTime Timestamp { get; }
        public int BatteryLevel { get; }
        public long FreeHeap { get; }

        /// <summary>Diagnostic values by position, e.g. probe temperatures in tenths of a kelvin.</summary>
        public List<int> DiagnosticList { get; }

        /// <summary>
        /// The list is kept by reference, not copied.
        /// </summary>
        public Diagnostics(DateTime timestamp, int batteryLevel, long freeHeap, List<int> diagnosticList)
        {
            Timestamp = timestamp;
            BatteryLevel = batteryLevel;
            FreeHeap = freeHeap;
            DiagnosticList = diagnosticList;
        }

        public override string ToString()
        {
            return ObjectUtils.ToString(this, true);
        }
    }
}
