/*
 * Sends an OK-code query and reads back a single OK-code byte; subclasses that change only the
 * request reuse this Parse.
 */
using Bluetooth.dataModel;
using Bluetooth.exception;
using Bluetooth.utils;
using static Bluetooth.utils.StringExtensions;
using static Bluetooth.utils.StreamUtils;

namespace Bluetooth.message
{
	internal class OkMessage : BleMessage<OkData>
	{
		internal override MessageCode QueryCode => MessageCode.OK;

		internal override MessageCode AnswerCode => MessageCode.OK;

		public OkMessage(BleDevice device) : base(device)
		{
		}
		
		protected override void Compose(byte version, params object[] data)
		{
			var type = (OkData.OkCode) data[0];

			_queryBuffer.WriteByte((byte) type);
			
			// Only JUMP carries an extra UInt32, taken from data[1], which must be a boxed long.
			if (type == OkData.OkCode.JUMP)
			{
				_queryBuffer.WriteUInt32((long) data[1]);
			}
		}

		protected override OkData Parse(byte version)
		{
			return new OkData(_answerBuffer.ReadByte().ToEnum<OkData.OkCode>());
		}
	}
}
