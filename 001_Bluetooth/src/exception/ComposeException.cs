/*
 * A BleException subtype that adds no state; its constructors pass the message and cause straight
 * to the base.
 */
using System;

namespace Bluetooth.exception
{
    public class ComposeException : BleException
    {
        public ComposeException() : base()
        {
        }


        public ComposeException(string msg) : base(msg)
        {
        }

        public ComposeException(string msg, Exception e) : base(msg, e)
        {
        }
    }
}
