/*
 * Builds and parses KO error messages, turning an answer into an InvalidMessageException. Compose
 * writes an error code, a message code, a version byte and optional text. For signature or
 * hash-type errors it also writes one extra byte. Parse chooses between that layout and a one-byte
 * form from older devices, based on the answer length.
 */
using System;
using System.IO;
using Bluetooth.exception;
using Bluetooth.utils;
using static Bluetooth.exception.InvalidMessageException;

namespace Bluetooth.message
{
	internal class KoMessage : BleMessage<InvalidMessageException>
	{
        internal override MessageCode QueryCode => code;
		internal override MessageCode AnswerCode => code;

        public KoMessage(BleDevice device) : base(device)
        { }

        internal KoMessage(BleMessage baseMessage) : base(baseMessage)
        { }

        /// <summary>
        /// Because this field is static, the query and answer codes are shared by every KoMessage
        /// instance.
        /// </summary>
        internal static MessageCode code = MessageCode.KO;
        protected override void Compose(byte version, params object[] data)
        {
            // data is expected as ErrorCode, MessageCode, version byte, string or null, then an
            // extra byte that is read only for INVALID_SIGNATURE or INVALID_HASH_TYPE.
            var ec = (ErrorCode)data[0];
            ((Stream)_queryBuffer).WriteByte((byte)ec);
            ((Stream)_queryBuffer).WriteByte((byte)(MessageCode)data[1]);
            ((Stream)_queryBuffer).WriteByte((byte)data[2]);
            _queryBuffer.WriteOpt((string)data[3], StreamUtils.WriteString);
            if (ec.Equals(ErrorCode.INVALID_SIGNATURE) || ec.Equals(ErrorCode.INVALID_HASH_TYPE))
            {
                ((Stream)_queryBuffer).WriteByte((byte)data[4]);
            }
        }

        protected override InvalidMessageException Parse(byte version)
        {
            if (AnswerLength != 1)
            {
                return ParseV0();
            }
            else
            {
                return ParseOldDevices();
            }
        }

        private InvalidMessageException ParseV0()
        {
            var ecRaw = ((Stream)_answerBuffer).ReadByte();

            // GENERAL is passed as the fallback value for an error code byte that is not
            // recognised.
            var cause = ecRaw.ToEnum(ErrorCode.GENERAL);
            var ec = cause;

            var mc = ((Stream)_answerBuffer).ReadByte();
            var mv = ((Stream)_answerBuffer).ReadByte();
            var message = StreamUtils.ReadOptString(_answerBuffer);

            var extraParams = new object[1]
            {
                    (cause == ErrorCode.INVALID_SIGNATURE || cause == ErrorCode.INVALID_HASH_TYPE) ? ((Stream)_answerBuffer).ReadByte() : 0
            };
            return InvalidMessageException.From(ec, mc, mv, message, extraParams);
        }

        private InvalidMessageException ParseOldDevices()
        {
            // Older devices send only the error code, so the message code and version come from
            // this message's query. The version is QueryVersion minus one, floored at 0: for
            // example, 3 gives 2 and 0 gives 0.
            return InvalidMessageException.From((ErrorCode)((Stream)_answerBuffer).ReadByte(),
                                                QueryCodeEffective,
                                                Math.Max(QueryVersion - 1, 0),
                                                "");
        }
    }
}
