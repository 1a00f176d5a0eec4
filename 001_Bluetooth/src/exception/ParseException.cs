/*
 * Another BleException subtype, set apart only by its type, so a handler can catch it separately
 * from the others.
 */
using System;

namespace Bluetooth.exception
{
    public class ParseException : BleException
    {
        public ParseException() : base()
        {
        }


        public ParseException(string msg) : base(msg)
        {
        }

        public ParseException(string msg, Exception e) : base(msg, e)
        {
        }
    }
}
