/*
 * Sends an empty READ_SLAVES request and parses the answer into Slaves. The answer starts with a
 * flag byte; only when it is 1 are two more bytes read and passed to Slave.Build.
 */
using Bluetooth.dataModel;
using Bluetooth.exception;
using Slave = Bluetooth.dataModel.Slave.Device;

namespace Bluetooth.message
{
	internal class CheckSlavesMessage : BleMessage<Slaves>
	{
		public CheckSlavesMessage(BleDevice device) : base(device)
        { }

        internal override MessageCode QueryCode =>  MessageCode.READ_SLAVES_REQ;
		internal override MessageCode AnswerCode => MessageCode.READ_SLAVES_ANS;

        protected override void Compose(byte version, params object[] data)
        { }

        protected override Slaves Parse(byte version)
        {
			// Slaves in the format (slave count) + Slaves (board id + version)
			byte unsecure = _answerBuffer.Read1Byte();

			// Any flag value other than 1 gives an empty Slaves and reads nothing further.
			return (unsecure == 1 ? new Slaves().AddSlave(Slave.Build(_answerBuffer.Read1Byte(),_answerBuffer.Read1Byte())) : new Slaves());
		}
    }	
}
