/*
 * Sends an empty diagnostics request and parses the answer into Diagnostics. Only answer version 2
 * is understood: a timestamp, a battery byte and a count byte, then a 32-bit free-heap value and
 * 16-bit stack entries. Any other version throws ParseException.
 */
using System;
using System.Collections.Generic;
using Bluetooth.dataModel;
using Bluetooth.exception;
using Syroot.BinaryData;

namespace Bluetooth.message
{
	internal class DiagnosticMessage : BleMessage<Diagnostics>
	{
		public DiagnosticMessage(BleDevice device) : base(device)
        { }

        internal override MessageCode QueryCode => MessageCode.READ_DIAGNOSTICS_REQ;
        internal override MessageCode AnswerCode => MessageCode.READ_DIAGNOSTICS_ANS;
        /// <summary>
        /// Version 2 is the highest answer layout accepted, and it is the only branch Parse
        /// handles.
        /// </summary>
        protected override byte AnswerMaxVersion => 2;

        protected override void Compose(byte version, params object[] data)
        { }

        protected override Diagnostics Parse(byte version)
        {
            if (version == 2)
            {
                DateTime date = _answerBuffer.ReadDateTime();
                int battLevel = _answerBuffer.Read1Byte();
                int stacksCount = _answerBuffer.Read1Byte();
                long freeHeap = 0;
                // With a zero count no heap value is read, so freeHeap stays 0.
                if (stacksCount > 0)
                {
                    freeHeap = _answerBuffer.ReadUInt32();
                }
                List<int> stacks = new List<int>(stacksCount);
                for (int i = 0; i < stacksCount - 1; i++)
                {
                    stacks.Add(_answerBuffer.ReadUInt16());
                }

                return new Diagnostics(date, battLevel, freeHeap, stacks);
            }

            throw new ParseException("No Diagnostic message found");
        }
	}
}
