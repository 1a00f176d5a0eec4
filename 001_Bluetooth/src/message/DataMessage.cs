/*
 * Sends a caller-supplied byte array as a DATA query and expects an OK answer, which OkMessage
 * handles.
 */
using Bluetooth.exception;

namespace Bluetooth.message
{
    internal class DataMessage : OkMessage
    {
        internal override MessageCode QueryCode => MessageCode.DATA;
        internal override MessageCode AnswerCode => MessageCode.OK;

        public DataMessage(BleDevice device) : base(device)
        { }

        protected override void Compose(byte version, params object[] data)
        {
            // data[0] must be a byte[], and it is written as is.
            byte[] raw = (byte[])data[0];
            _queryBuffer.Write(raw);
        }
	}
}
