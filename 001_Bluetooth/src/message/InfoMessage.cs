/*
 * Reads device information in answer to an empty READ_INFO request. Answer version 1 carries two
 * optional strings and two optional MAC addresses. Other versions carry plain strings and give
 * null MACs. The board id is not read from the answer; it is taken from BoardId as hex.
 */
using Bluetooth.exception;
using Syroot.BinaryData;
using Bluetooth.dataModel;
using Bluetooth.utils;
using System;

namespace Bluetooth.message
{
    internal class InfoMessage : BleMessage<Info>
    {
        internal override MessageCode QueryCode => MessageCode.READ_INFO_REQ;
        internal override MessageCode AnswerCode => MessageCode.READ_INFO_ANS;
        protected override byte AnswerMaxVersion => 1;

        public InfoMessage(BleDevice device) : base(device)
        { }

        protected override Info Parse(byte version)
        {
			if(version == AnswerMaxVersion)
			{
				// C# evaluates arguments left to right, so the argument order here is the order in
				// which fields are read from the stream.
				return new Info(StreamUtils.ReadOptString(_answerBuffer)
							  , StreamUtils.ReadOptString(_answerBuffer)
							  , BoardId.ToHex()
							  , _answerBuffer.ReadString()
							  , _answerBuffer.ReadUInt16()
							  , _answerBuffer.ReadOptObj<String>(stream => StreamUtils.ReadMac(stream))
							  , _answerBuffer.ReadOptObj<String>(stream => StreamUtils.ReadMac(stream)));
			}
			return new Info(_answerBuffer.ReadString()
						  , _answerBuffer.ReadString()
						  , BoardId.ToHex()
						  , _answerBuffer.ReadString()
						  , _answerBuffer.ReadUInt16()
						  , null, null);
		}

		protected override void Compose(byte version, params object[] data)
        { }
    }
}
