/*
 * Immutable snapshot of a connection state paired with an optional exception, pushed through a
 * device's connection stream so that subscribers can test the state and learn why a link dropped.
 */
using Bluetooth.utils;
using System;

namespace Bluetooth
{
    public class BleConnection
    {
        public BleConnectionStatus Status { get; }
        public Exception Error { get; }
        /// <summary>
        /// True only when an exception was passed in; a DISCONNECTED status by itself does not set
        /// it.
        /// </summary>
        public bool HasError => Error != null;

        public BleConnection(BleConnectionStatus status, Exception error = null)
        {
            Status = status;
            Error = error;
        }

        public bool IsConnected()
        {
            return Status == BleConnectionStatus.CONNECTED;
        }

        public bool IsConnecting()
        {
            return Status == BleConnectionStatus.CONNECTING;
        }

        public bool IsDisconnected()
        {
            return Status == BleConnectionStatus.DISCONNECTED;
        }

        public bool IsDisconnecting()
        {
            return Status == BleConnectionStatus.DISCONNECTING;
        }

        public override string ToString()
        {
            return ObjectUtils.ToString(this, true);
        }
    }
}
