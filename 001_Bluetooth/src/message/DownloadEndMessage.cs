/*
 * Parses the closing answer of a download, which carries a hash and a signature for the
 * transferred data. Compose always throws, so this class only reads answers. It can be built from
 * a device or from an existing BleMessage.
 */
using System.IO;
using Bluetooth.exception;
using Bluetooth.dataModel;
using Bluetooth.utils;

namespace Bluetooth.message
{
	internal class DownloadEndMessage : BleMessage<DownloadParams>
	{

		internal override MessageCode QueryCode => MessageCode.OK;
		internal override MessageCode AnswerCode => MessageCode.DO_DOWNLOAD_ANS;

        public DownloadEndMessage(BleDevice device) : base(device)
        { }

        internal DownloadEndMessage(BleMessage baseMessage) : base(baseMessage)
        { }

        protected override void Compose(byte version, params object[] data)
        {
            throw new ComposeException("this message can't be composed");
        }

		protected override DownloadParams Parse(byte version)
		{
            // Each type byte selects an enum value whose Size() gives how many bytes follow. The
            // hash and signature lengths therefore depend on the types received.
            var hashType = ((Stream)_answerBuffer).ReadByte().ToEnum<HashUtils.HashType>();
			var hash = _answerBuffer.ReadBytes(hashType.Size());
            var signType = ((Stream)_answerBuffer).ReadByte().ToEnum<HashUtils.SignatureType>();
            var signature = _answerBuffer.ReadBytes(signType.Size());

            return new DownloadParams(hashType, hash, signType, signature);
		}
	}
}
