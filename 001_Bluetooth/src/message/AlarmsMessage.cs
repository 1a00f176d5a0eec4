/*
 * Builds the alarm read request and decodes the alarm list from its answer, on top of the framing
 * and checks in BleMessage<Alarms>. Compose writes the caller's channel pairs as the request
 * payload. Parse runs after ParseMessage has verified the answer, reads one alarm per loop pass
 * and returns them together with the raw answer bytes.
 */
using System.Collections.Generic;

using Bluetooth.dataModel;
using Bluetooth.exception;
using Bluetooth.utils;

using Syroot.BinaryData;

namespace Bluetooth.message
{
    internal class AlarmsMessage : BleMessage<Alarms>
    {
        /**
     * Create a request message.
     */
        public AlarmsMessage(BleDevice device) : base(device) { }

        internal override MessageCode QueryCode => MessageCode.READ_ALARMS_REQ;

        internal override MessageCode AnswerCode => MessageCode.READ_ALARMS_ANS;

        /// <summary>
        /// Answer versions 0 to 2 pass the base range check, but Parse decodes only versions 1 and
        /// 2.
        /// </summary>
        protected override byte AnswerMaxVersion => 2;


        protected override void Compose(byte version, params object[] data)
        {
            // With no arguments the payload is an empty pair list; otherwise data[0] must be a
            // List<KeyValuePair<int,int>>, or the cast throws and ComposeMessage wraps that in a
            // ComposeException.
            List<KeyValuePair<int, int>> _channels = data.Length == 0 ? new List<KeyValuePair<int, int>>(0) : (List<KeyValuePair<int, int>>)data[0];

            // Each pair is written as two single bytes, key first, then value.
            _queryBuffer.WriteArray(_channels, (s, d) => s.WritePair(d, StreamUtils.WriteByte, StreamUtils.WriteByte));
        }

        protected override Alarms Parse(byte version)
        {
            // A version 1 answer carries exactly one alarm and no count byte, a version 2 answer
            // starts with a one-byte count, and any other version yields -1.
            int? count = version switch
            {
                1 => 1,
                2 => _answerBuffer.Read1Byte(),
                _ => -1
            };

            // Only a version other than 1 or 2 reaches this, for example version 0.
            if (count <= -1)
            {
                throw new ParseException("No Alarm message found");
            }

            List<Alarm> results = new List<Alarm>(count.Value);

            for (int i = 0; i < count; i++)
            {
                int? num = _answerBuffer.Read1Byte();
                // The value 255 in the number byte means the alarm has no number.
                if (num == 255)
                {
                    num = null;
                }
                // The id is a 16-bit big-endian value kept as its decimal text.
                string id = _answerBuffer.ReadUInt16().ToString();
                System.DateTime timestamp = _answerBuffer.ReadDateTime();

                int[] channels = _answerBuffer.ReadArray(s => s.ReadUInt16Ex());
                int[] values = _answerBuffer.ReadArray(s => s.ReadUInt16Ex());

                Alarm alarm = new Alarm(num, id, timestamp, channels, values);
                results.Add(alarm);
            }

            return new Alarms(results, GetRawAnswerMessage());
        }
    }

}
