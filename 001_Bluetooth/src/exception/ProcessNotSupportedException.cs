/*
 * A BleException subtype with no added members; catching BleException also catches it, while
 * catching this type alone targets only it.
 */
using System;

namespace Bluetooth.exception
{
    public class ProcessNotSupportedException : BleException
    {
        public ProcessNotSupportedException() : base()
        {
        }


        public ProcessNotSupportedException(string msg) : base(msg)
        {
        }

        public ProcessNotSupportedException(string msg, Exception e) : base(msg, e)
        {
        }
    }
}
