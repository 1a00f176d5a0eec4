/*
 * Static tracing helpers: Init stores a start time, and each message or raw notification is traced
 * with the milliseconds elapsed since then. RegisterRawData hooks one characteristic's
 * ValueUpdated event after unhooking any earlier one, and Clear removes the hook. Both take Lock,
 * so at most one characteristic is watched at a time.
 */
using System;
using Bluetooth.message;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;

namespace Bluetooth.utils
{
    /// <summary>
    /// Traces the messages exchanged and the raw notifications of the characteristic that carries
    /// the device's data.
    /// </summary>
    internal static class Debug
    {
        private static readonly object Lock = new object();
        private static ICharacteristic _rawData;
        /// <summary>
        /// Until Init runs this is 0, so Elapsed shows milliseconds since system start.
        /// </summary>
        private static long _startTicks;

        public static void Init()
        {
            _startTicks = Environment.TickCount64;
            Trace.Message("BLE debug started");
        }

        private static long Elapsed => Environment.TickCount64 - _startTicks;

        public static void SignalQueryMessage(BleMessage message)
        {
            Trace.Message("{0} ms{1}", Elapsed, message.ToStringQueryMessage());
        }

        public static void SignalAnswerMessage(BleMessage message)
        {
            Trace.Message("{0} ms{1}", Elapsed, message.ToStringAnswerMessage());
        }

        public static void RegisterRawData(ICharacteristic characteristic)
        {
            lock (Lock)
            {
                // Clear takes the same lock again, which Monitor allows on the same thread, and
                // drops the handler on the previous characteristic before the new one is hooked.
                Clear();
                _rawData = characteristic;
                _rawData.ValueUpdated += OnRawData;
            }
        }

        public static void Clear()
        {
            lock (Lock)
            {
                if (_rawData != null)
                {
                    _rawData.ValueUpdated -= OnRawData;
                    _rawData = null;
                }
            }
        }

        private static void OnRawData(object sender, CharacteristicUpdatedEventArgs e)
        {
            Trace.Message("{0} ms raw: {1}", Elapsed, e.Characteristic.Value.ToHex());
        }
    }
}
