/*
 * Starts a file upload: sends the upload type, file size, hash and optional signature, then reads
 * back the chunk size and maximum transfer size the device accepts.
 */
using Bluetooth.dataModel;
using Bluetooth.exception;
using Bluetooth.utils;
using static Bluetooth.utils.StringExtensions;
using static Bluetooth.utils.StreamUtils;

namespace Bluetooth.message
{
	internal class UploadMessage : BleMessage<UploadParams>
	{
		internal override MessageCode QueryCode => MessageCode.DO_UPLOAD_REQ;

		internal override MessageCode AnswerCode => MessageCode.DO_UPLOAD_ANS;

		public UploadMessage(BleDevice device) : base(device)
		{
		}

		protected override void Compose(byte version, params object[] data)
		{
			var type = (FileTransfer.UploadType) data[0];
			var file = (FileTransfer) data[1];

			_queryBuffer.WriteByte((int) type);
			_queryBuffer.WriteUInt32(file.FileSize);
			
			_queryBuffer.WriteByte((int) file.FileHashType);
			_queryBuffer.WriteBytes(file.FileHash.FromBase64());

			if (file.IsSigned)
			{
				var signature = file.Signature!.FromBase64();

				// The decoded signature must be exactly the length its type defines, otherwise
				// ComposeException is thrown before the signature type is written; the hash length
				// is not checked.
				if (signature.Length != file.SignatureType!.Value.Size())
				{
					throw new ComposeException("Invalid signature provided.");
				}
				
				_queryBuffer.WriteByte((int) file.SignatureType!.Value);
				_queryBuffer.WriteBytes(signature);
			}
		}

		protected override UploadParams Parse(byte version)
		{
			var chunkSize = _answerBuffer.ReadUInt16();
			var maxTransfer = _answerBuffer.ReadUInt32();
			return new UploadParams(chunkSize, maxTransfer);
		}
	}
}
