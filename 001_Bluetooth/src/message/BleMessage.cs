/*
 * Frames messages for the BLE link: a query is built in one big-endian stream, and an answer is
 * assembled byte by byte in another. A frame holds a 4-byte board id, a code byte, a version byte
 * and a 16-bit payload length, then the payload, then a protocol version byte, a message id byte
 * and a 2-byte CRC. ComposeMessage writes header, subclass payload and tail, and IncrementId
 * rewrites only the tail. WriteAnswer is a state machine that resyncs on the board id and returns
 * true once a whole frame is held. The getters read fields back at fixed offsets.
 */
using Syroot.BinaryData;
using System;
using System.IO;
using System.Text;
using Bluetooth.exception;
using Bluetooth.utils;
using Plugin.BLE.Abstractions;
using Convert = System.Convert;

namespace Bluetooth.message
{
    /**
     * This class represents a message to exchange on BLE.
     */
    public abstract class BleMessage : IDisposable
    {
        /// <summary>
        /// Starts at 0xFF so the first read of MsgId wraps to 0.
        /// </summary>
        private static byte _msgId = 0xFF;
        private const byte BOARD_ID_POS = 0;
        private const byte BOARD_ID_LENGTH = 4;
        private const byte CODE_POS = 4;
        private const byte LEN_POS = 6;
        /// <summary>
        /// The 8 header bytes are the board id at offsets 0 to 3, the code at 4, the version at 5
        /// and the length at 6 and 7.
        /// </summary>
        protected const byte HEADER_LENGTH = BOARD_ID_LENGTH + 1 + 1 + 2; // id, msg (code + version) & len
        private const byte CRC_LENGTH = 2;
        /// <summary>
        /// For a 3-byte payload a frame is 8 + 3 + 4 = 15 bytes, with the message id at offset 12
        /// and the CRC at offsets 13 and 14.
        /// </summary>
        protected const byte TAIL_LENGTH = 1 + 1 + CRC_LENGTH; // protocol version, msg id + crc
        /// <summary>
        /// These are initial capacities only; the memory streams grow as needed.
        /// </summary>
        private const int AVG_BUFFER_SIZE_QUERY = 80;
        private const int AVG_BUFFER_SIZE_ANSWER = 200;
        /// <summary>
        /// Upper bound on the payload length, both when composing a query and when accepting an
        /// answer length.
        /// </summary>
        private const int MAX_MSG_LENGTH = 1024;

        /// <summary>
        /// Stays -1 until the answer's length field has been read, and goes back to -1 on
        /// ClearAnswer.
        /// </summary>
        public int AnswerLength { get; private set; } = -1;

        /// <summary>
        /// Current stage of answer reception; START is the enum's default value.
        /// </summary>
        private Receiving _answerStatus;
        /// <summary>
        /// Set only once ComposeMessage has written a complete frame; IncrementId and
        /// GetQueryMessage depend on it.
        /// </summary>
        protected bool _queryStatus;

        protected BinaryStream _answerBuffer;
        protected BinaryStream _queryBuffer;

        // already initialized so as all children can use them in their constructors
        protected byte[] BoardId { get; }


        /**
         * Constructor that copy a message.
         */
        protected BleMessage(BleMessage source)
        {
            // The copy holds the same stream objects as the source, so writing to or disposing
            // either message affects both.
            _answerBuffer = source._answerBuffer;
            _queryBuffer = source._queryBuffer;
            _answerStatus = source._answerStatus;
            _queryStatus = source._queryStatus;

            BoardId = source.BoardId;
            AnswerLength = source.AnswerLength;
        }

        protected BleMessage(byte[] boardId)
        {
            // Both streams use big-endian numbers, UTF-8 zero-terminated strings and CTime dates,
            // which subclass Compose and Parse inherit.
            _answerBuffer = new BinaryStream(new MemoryStream(AVG_BUFFER_SIZE_ANSWER),
                ByteConverter.Big, Encoding.UTF8,
                BooleanCoding.Byte, DateTimeCoding.CTime, StringCoding.ZeroTerminated);

            _queryBuffer = new BinaryStream(new MemoryStream(AVG_BUFFER_SIZE_QUERY),
                ByteConverter.Big, Encoding.UTF8,
                BooleanCoding.Byte, DateTimeCoding.CTime, StringCoding.ZeroTerminated);

            BoardId = boardId;
        }

        /// <summary>
        /// Only the board id is taken from the device, and every accepted answer must start with
        /// it.
        /// </summary>
        protected BleMessage(BleDevice device) : this(device.BoardId) { }

        public bool HasAnswer()
        {
            return _answerStatus == Receiving.READY;
        }

        public bool IsKoAnswer()
        {
            // Compares the raw code byte with KoMessage.code, so a KO can arrive in place of any
            // expected answer.
            return HasAnswer() && AnswerCodeEffective == (int)KoMessage.code;
        }

        public void ClearAnswer()
        {
            // After this, the next byte fed to WriteAnswer is compared with the first board id
            // byte.
            _answerStatus = Receiving.START;
            _answerBuffer.Clear();
            AnswerLength = -1;
        }

        /**
         * <param name="data">where data[0] can store any byte to format together with the output stream provided by
         * the overridden method, then data[n] are common parameters</param>
         */
        public void ComposeMessage(byte? version = null, params object[] data)
        {
            // Without a version the highest supported query version is used; with the default
            // QueryMaxVersion of 0, only version 0 is accepted.
            byte v = version ?? QueryMaxVersion;
            // Cleared before any check, so a failed compose leaves no query for GetQueryMessage or
            // IncrementId to use.
            _queryStatus = false;
            _queryBuffer.Clear();
            if (v > QueryMaxVersion)
            {
                throw new UnsupportedMessageVersion((int)QueryCode, v);
            }

            try
            {
                // The order matters: WriteTail measures the payload from the stream position that
                // Compose leaves behind.
                WriteHeader(v);
                Compose(v, data);
                WriteTail();
            }
            catch (Exception e) when (!(e is ComposeException))
            {
                throw new ComposeException("Compose failed: ", e);
            }

            _queryStatus = true;
        }

        private void WriteHeader(byte version)
        {
            _queryBuffer.Write(BoardId);
            _queryBuffer.WriteByte((byte) QueryCode);
            _queryBuffer.WriteByte(version);
            // Placeholder for the payload length, which WriteTail patches once the payload is
            // written.
            _queryBuffer.WriteUInt16(0);
        }

        private void WriteTail()
        {
            // Measured before any tail byte is written, so Position minus 8 is exactly the payload
            // size.
            ushort updatedLen = ComputePayloadLength(_queryBuffer);
            _queryBuffer.WriteAt(LEN_POS, updatedLen, StreamUtils.WriteUInt16);
            _queryBuffer.WriteByte(0); // protocol version
            _queryBuffer.WriteByte(MsgId);
            // The CRC covers every byte written so far: header, payload, protocol version and
            // message id.
            _queryBuffer.Write(HashUtils.ComputeCrc(((MemoryStream)_queryBuffer.BaseStream).ToArray()));
        }

        /// <summary>
        /// Erase the tail of previous message so as new tail can be written
        ///
        /// Method used to initialize this query with new message id
        /// </summary>
        public void IncrementId()
        {
            // Only a fully composed query has a tail to replace.
            if (_queryStatus)
            {
                // Drops the old 4-byte tail, which needs the stream position at the frame end;
                // WriteTail then takes a new MsgId and computes a new CRC over it.
                _queryBuffer.SetLength(_queryBuffer.Position - TAIL_LENGTH);
                WriteTail();
            }
        }

        // impossible for payload to be more than UInt16 cause "Tail" is an indicator, so its length has to be counted in
        // there is a check at acceptAnswer too
        private static ushort ComputePayloadLength(Stream stream)
        {
            long len = stream.Position - HEADER_LENGTH;
            // A payload over 1024 bytes, or a position still inside the header, raises
            // InternalBufferOverflowException, which ComposeMessage wraps in a ComposeException.
            if (len < 0 || len > MAX_MSG_LENGTH)
            {
                throw new InternalBufferOverflowException();
            }
            return (ushort)len;
        }

        public byte[] GetQueryMessage()
        {
            if (_queryStatus)
            {
                Debug.SignalQueryMessage(this);
                return ((MemoryStream)_queryBuffer.BaseStream).ToArray();
            }

            // A query that is not composed, or whose compose failed, yields an empty array.
            return new byte[0];
        }

        public byte[] GetRawAnswerMessage()
        {
            if (_answerStatus != Receiving.READY)
            {
                return new byte[0];
            }

            // Returns the whole frame from offset 0, tail included.
            return _answerBuffer.ReadAt<BinaryStream, byte[]>(0, StreamUtils.Read);
        }

        protected bool HasEmptyPayload(Stream stream)
        {
            // True when the stream holds nothing beyond header and tail, that is 12 bytes or
            // fewer.
            return stream.Length <= HEADER_LENGTH + TAIL_LENGTH;
        }


        public int QueryLength
        {
            get
            {
                return _queryBuffer.TryReadAt(LEN_POS, StreamUtils.ReadUInt16Ex);
            }
        }

        public int QueryId
        {
            get
            {
                // The message id sits one byte past the payload, after the protocol version byte.
                return _queryBuffer.TryReadAt(HEADER_LENGTH + QueryLength + 1, StreamUtils.ReadByteEx);
            }
        }

        public int AnswerId
        {
            get
            {
                return _answerBuffer.TryReadAt(HEADER_LENGTH + AnswerLength + 1, StreamUtils.ReadByteEx);
            }
        }

        public int QueryCodeEffective => (int)QueryCode;

        /**
         * <returns>-1 if unavailable</returns>
         */
        public int AnswerCodeEffective
        {
            get
            {
                return _answerBuffer.TryReadAt(CODE_POS, StreamUtils.ReadByteEx);
            }
        }

        public int QueryVersion
        {
            get
            {
                return _queryBuffer.TryReadAt(CODE_POS + sizeof(byte), StreamUtils.ReadByteEx);
            }
        }

        public int AnswerVersion
        {
            get
            {
                return _answerBuffer.TryReadAt(CODE_POS + sizeof(byte), StreamUtils.ReadByteEx);
            }
        }

        public byte[] QueryBoardId => BoardId;


        public byte[] AnswerBoardId
        {
            get
            {
                return _answerBuffer.TryReadAt(0, x => x.ReadBytes(BOARD_ID_LENGTH), new byte[0]);
            }
        }

        public byte[] QueryHash
        {
            get
            {
                // The CRC is the last two bytes, at offset 8 + length + 4 - 2.
                return _queryBuffer.TryReadAt(HEADER_LENGTH + QueryLength + TAIL_LENGTH - CRC_LENGTH, x => x.ReadBytes(CRC_LENGTH), new byte[0]);
            }
        }

        public byte[] AnswerHash
        {
            get
            {
                return _answerBuffer.TryReadAt(HEADER_LENGTH + AnswerLength + TAIL_LENGTH - CRC_LENGTH, x => x.ReadBytes(CRC_LENGTH), new byte[0]);
            }
        }

        protected byte[] GetPayload(Stream stream)
        {
            // The length is chosen by which of this message's two streams was passed in.
            int len = ReferenceEquals(stream, _queryBuffer) ? QueryLength : AnswerLength;

            // Reads at most the bytes actually present after the header, so a partly received
            // answer gives a shorter payload, and a length of 0 or -1 gives an empty array.
            return len <= 0 ? new byte[0] : StreamUtils.ReadAt(stream, HEADER_LENGTH, x => x.ReadBytes((int)Math.Min(len, stream.Length - HEADER_LENGTH)));
        }

        /// <summary>
        /// Feeds one received byte into the answer state machine and returns true only for the byte
        /// that completes the frame; each state ends at a fixed offset computed from the header,
        /// the length and the tail.
        /// </summary>
        internal bool WriteAnswer(byte data)
        {
            switch (_answerStatus)
            {
                case Receiving.START:
                    // In START the buffer position equals the number of board id bytes matched so
                    // far, so each byte is checked against the next expected one; a mismatch at
                    // position 0 simply drops the byte.
                    if (data == BoardId[_answerBuffer.Position])
                    {
                        _answerBuffer.WriteByte(data);
                        if (_answerBuffer.Position == BOARD_ID_LENGTH)
                        {
                            _answerStatus = Receiving.CODE;
                        }
                    }
                    // Restart has already been called and this new byte is the new beginning
                    else if (_answerBuffer.Position == 1)
                    {
                        Restart(data);
                    }
                    // A new start byte has been received instead of the continuation of the currently parsed BoardId
                    else if (_answerBuffer.Position > 1)
                    {
                        // reset reading cursor to 1
                        _answerBuffer.Position = 1;

                        // retrieve the next potential BoardId value
                        byte[] id = _answerBuffer.Read();

                        // clear buffer with old BoardID so as Restart does
                        ClearAnswer();

                        // Have the bytes after the old start, then the new byte, treated as a new beginning
                        id.ForEach(b => WriteAnswer(b));
                        // Replaying lets an overlapping id resync: with board id A A B C and input
                        // A A A, the third A fails at index 2, the replayed second A matches index
                        // 0, and the new A matches index 1.
                        WriteAnswer(data);
                    }

                    break;

                case Receiving.CODE:
                    _answerBuffer.WriteByte(data);
                    _answerStatus = Receiving.VERSION;
                    break;

                case Receiving.VERSION:
                    _answerBuffer.WriteByte(data);
                    _answerStatus = Receiving.LEN;
                    break;

                case Receiving.LEN:
                    _answerBuffer.WriteByte(data);
                    if (_answerBuffer.Position == HEADER_LENGTH)
                    {
                        // Read once both length bytes are in, when the position reaches 8.
                        AnswerLength = _answerBuffer.ReadAt(LEN_POS, StreamUtils.ReadUInt16);
                        if (AnswerLength <= MAX_MSG_LENGTH)
                        {
                            // An empty payload goes straight on to the tail.
                            _answerStatus = AnswerLength == 0 ? Receiving.ID : Receiving.PAYLOAD;
                        }
                        else
                        {
                            // An oversized length discards the frame, and the current byte is
                            // tried again as a possible start.
                            Restart(data, $"invalid length {AnswerLength}");
                        }
                    }
                    break;

                case Receiving.PAYLOAD:
                    _answerBuffer.WriteByte(data);
                    if (_answerBuffer.Position == AnswerLength + HEADER_LENGTH)
                    {
                        _answerStatus = Receiving.ID;
                    }
                    break;

                case Receiving.ID:
                    _answerBuffer.WriteByte(data);
                    // The ID state takes both the protocol version byte and the message id byte,
                    // ending 2 bytes before the CRC.
                    if (_answerBuffer.Position == AnswerLength + HEADER_LENGTH + TAIL_LENGTH - CRC_LENGTH)
                    {
                        _answerStatus = Receiving.CRC;
                    }
                    break;

                case Receiving.CRC:
                    _answerBuffer.WriteByte(data);
                    // For a 3-byte payload the frame completes at position 15.
                    if (_answerBuffer.Position == HEADER_LENGTH + AnswerLength + TAIL_LENGTH)
                    {
                        _answerStatus = Receiving.READY;
                        Debug.SignalAnswerMessage(this);
                        return true;
                    }
                    break;

                case Receiving.READY:
                    // A byte arriving after a complete answer discards that answer and may begin a
                    // new frame.
                    Restart(data);
                    break;
            }

            return false;
        }

        private void Restart(byte data, string error = null)
        {
            // Clears first and then feeds the byte again, so the byte that broke a frame can start
            // the next one.
            ClearAnswer();
            if (error != null)
            {
                Trace.Message("Corrupted message received: " + error);
            }
            WriteAnswer(data);
        }

        protected bool CheckAnswerHash()
        {
            byte[] recomputedHash = AnswerHash;

            // AnswerHash is empty when the CRC bytes are not present, and that counts as a
            // mismatch.
            if (recomputedHash.Length != CRC_LENGTH)
            {
                return false;
            }

            // The CRC is checked over every byte before the last two, the same span WriteTail
            // covers for queries.
            return HashUtils.CheckCrc(_answerBuffer.ReadAt(0, s => s.ReadBytes((int)(_answerBuffer.Length - CRC_LENGTH))), recomputedHash);
        }

        public override string ToString()
        {
            return ToStringQueryMessage() + ToStringAnswerMessage();
        }

        public string ToStringQueryMessage()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("\nQuery message: ");
            sb.Append(string.Format("\n\tID: {0}", QueryId));
            sb.Append("\n\tboard ID: " + QueryBoardId.ToHex());
            sb.Append(string.Format("\n\tcode & ver: 0x{0:X2} 0x{1:X2}", QueryCodeEffective, QueryVersion));
            sb.Append(string.Format("\n\ttype: {0}", (MessageCode)QueryCodeEffective));
            sb.Append(string.Format("\n\tlen: {0}", QueryLength));
            sb.Append("\n\tcrc: 0x" + QueryHash.ToHex());
            sb.Append("\n\tpayload: " + GetPayload(_queryBuffer).ToHex());
            sb.Append("\n");
            return sb.ToString();
        }

        public string ToStringAnswerMessage()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("\nAnswer message: ");
            sb.Append(string.Format("\n\tID: {0}", AnswerId));
            sb.Append("\n\tboard ID: " + AnswerBoardId.ToHex());
            sb.Append(string.Format("\n\tcode & ver: 0x{0:X2} 0x{1:X2}", AnswerCodeEffective, AnswerVersion));
            sb.Append(string.Format("\n\ttype: {0}", (MessageCode)AnswerCodeEffective));
            sb.Append(string.Format("\n\tlen: {0}", AnswerLength));
            sb.Append("\n\tcrc: 0x" + AnswerHash.ToHex());
            sb.Append("\n\tpayload: " + GetPayload(_answerBuffer).ToHex());
            sb.Append("\n");
            return sb.ToString();
        }

        internal abstract MessageCode QueryCode { get; }

        internal abstract MessageCode AnswerCode { get; }

        /// <summary>
        /// Both maxima default to 0; a subclass raises them to accept later formats.
        /// </summary>
        protected virtual byte QueryMaxVersion => 0;

        protected virtual byte AnswerMaxVersion => 0;

        /// <summary>
        /// This method performs the message composition. The common header and tail (board ID, message ID and so on)
        /// are written around it by ComposeMessage.
        /// </summary>
        protected abstract void Compose(byte version, params object[] data);


        /// <summary>
        /// Each read of the getter advances the shared counter and skips 0xFF: from 0xFE it steps
        /// to 0xFF and then to 0x00, so ids run from 0 to 0xFE. After the setter runs, the next
        /// read returns the set value plus one, again skipping 0xFF.
        /// </summary>
        public static byte MsgId
        {
            protected get
            {
                if (++_msgId == 0xFF)
                {
                    ++_msgId;
                }
                return _msgId;
            }

            set
            {
                _msgId = value;
            }
        }

        /// <summary>
        /// Reception stages in the order the frame's fields arrive.
        /// </summary>
        private enum Receiving
        {
            START,
            CODE,
            VERSION,
            LEN,
            PAYLOAD,
            ID,
            CRC,
            READY
        }

        #region IDisposable Support
        private bool _disposedValue = false;

        /// <summary>
        /// The streams are disposed only on the explicit Dispose path, and at most once.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    _answerBuffer.Dispose();
                    _queryBuffer.Dispose();
                }

                _disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
