/*
 * Adds typed parsing to BleMessage. ParseMessage checks a received answer in a fixed order: it
 * must be complete, its CRC must match, its message id must match the query's, it must not be a KO
 * answer, and it must carry the expected answer code. InnerParse then limits the stream to header
 * plus payload while the subclass's Parse runs, and it puts the tail back afterwards.
 */
using Bluetooth.dataModel;
using Bluetooth.exception;
using Bluetooth.utils;

namespace Bluetooth.message
{
    /**
     * Generic parsing answer message.
     */
    internal abstract class BleMessage<T> : BleMessage where T : IBleData
    {

        protected abstract T Parse(byte version);

        public BleMessage(BleDevice device) : base(device) { }

        public BleMessage(byte[] boardId) : base(boardId) { }

        public BleMessage(BleMessage source) : base(source) { }

        /**
         * Call this method from TaskPool thread
         */
        public T ParseMessage()
        {
            if (!HasAnswer())
            {
                throw new ParseException("Answer message is not ready!");
            }
            if (!CheckAnswerHash())
            {
                throw new CorruptedMessageException((int)AnswerCode, AnswerVersion, null, true);
            }

            // When no query has been composed, the expected id comes from the static MsgId, and
            // reading that getter advances the shared counter.
            if ((_queryStatus ? QueryId : MsgId) != AnswerId)
            {
                throw new CorruptedMessageException((int)AnswerCode, AnswerVersion, "Wrong id message received", true);
            }

            if (IsKoAnswer())
            {
                // The KO answer is parsed into its own object, which is then thrown as the
                // exception.
                throw new KoMessage(this).InnerParse();
            }
            else if (AnswerCodeEffective != (int)AnswerCode)
            {
                throw new UnsupportedMessageCode(AnswerCodeEffective, AnswerVersion, $"Expected {AnswerCode}");
            }
            return InnerParse();
        }

        private T InnerParse()
        {
            // AnswerVersion must lie between 0 and AnswerMaxVersion, so an unreadable version
            // below 0 is rejected as well.
            if (AnswerVersion < 0 || AnswerVersion > AnswerMaxVersion)
            {
                throw new UnsupportedMessageVersion((int)AnswerCode, AnswerVersion, "", false);
            }

            // Saves the tail bytes after the payload: protocol version, message id and CRC.
            _answerBuffer.Position = 8 + AnswerLength;
            byte[] restore = _answerBuffer.Read();
            _answerBuffer.Position = 8;
            // Cutting the stream at the payload end keeps a subclass from reading tail bytes as
            // data, and parsing starts at offset 8, just past the header.
            _answerBuffer.SetLength(8 + AnswerLength);

            try
            {
                return Parse((byte)AnswerVersion);
            }
            catch (System.Exception e) when (!(e is ParseException))
            {
                throw new ParseException("Parse failed: ", e);
            }
            finally
            {
                // Restoring the tail keeps AnswerId, AnswerHash and GetRawAnswerMessage working
                // after parsing, whether Parse returned or threw.
                _answerBuffer.Position = 8 + AnswerLength;
                _answerBuffer.Write(restore);
            }
        }
    }
}
