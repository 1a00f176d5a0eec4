/*
 * Base exception for Bluetooth errors; the compose, parse and unsupported-process exceptions all
 * derive from it.
 */
using System;

namespace Bluetooth.exception
{
    public class BleException : Exception
    {
        public BleException() : base()
        {
        }


        public BleException(string msg) : base(msg)
        {
        }

        public BleException(string msg, Exception e) : base(msg, e)
        {
        }
    }
}
