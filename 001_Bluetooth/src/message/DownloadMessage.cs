/*
 * Starts a download by sending the requested download type as one byte. The DATA answer is wrapped
 * as ForwardableBleData.
 */
using Bluetooth.dataModel;
using Bluetooth.exception;
using Bluetooth.utils;

namespace Bluetooth.message
{
	internal class DownloadMessage : BleMessage<ForwardableBleData>
	{
		internal override MessageCode QueryCode => MessageCode.DO_DOWNLOAD_REQ;

		internal override MessageCode AnswerCode => MessageCode.DATA;

        public DownloadMessage(BleDevice device) : base(device)
        { }

		protected override void Compose(byte version, params object[] data)
		{
			// data[0] must be a FileTransfer.DownloadType, and its numeric value is what is
			// written.
			FileTransfer.DownloadType type = (FileTransfer.DownloadType)data[0];
			_queryBuffer.WriteByte((int)type);
		}

		protected override ForwardableBleData Parse(byte version)
		{
			return new ForwardableBleData(_answerBuffer.Read());
		}
	}
}
