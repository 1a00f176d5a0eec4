/*
 * Tests how a board message frames its query and how it checks and parses answers, all against one
 * simulated board. Each test composes a message and builds an answer frame with Answer. Feed
 * pushes that frame in one byte at a time, and then ParseMessage gives a model or throws. Answer
 * builds the frame as a board does: the board id, code, version, a two-byte payload length, the
 * payload, a zero byte and the query id, then the CRC of everything before it. Each case changes
 * one part of the frame (CRC, id, code, version or a KO payload) to reach one outcome.
 */
using System;
using System.Linq;
using Bluetooth;
using Bluetooth.dataModel;
using Bluetooth.exception;
using Bluetooth.message;
using Bluetooth.utils;
using Plugin.BLE;
using Xunit;

namespace Telneria.Tests
{
    /// <summary>001's frames: how a query is framed, and how an answer is checked and parsed.</summary>
    public class BleFrameTests
    {
        /// <summary>
        /// Every frame in both directions opens with these four bytes. The resync case in the CRC
        /// test prefixes a frame with the first two of them.
        /// </summary>
        private static readonly byte[] BoardId = { 0x00, 0x01, 0xE2, 0x40 };

        /// <summary>
        /// The message only needs a device. First throws if the simulator has no peripheral whose
        /// board id is 123456.
        /// </summary>
        private static BleDevice Device() =>
            new BleDevice(CrossBluetoothLE.Simulated.Peripherals.First(p => p.Board.BoardId == 123456));

        /// <summary>An answer frame as a board sends it.</summary>
        private static byte[] Answer(MessageCode code, byte version, byte[] payload, int id)
        {
            // The length goes high byte first, so a 300-byte payload gives 1 then 44. An empty
            // payload gives a 12-byte frame once the 2-byte CRC is added.
            var frame = BoardId.Concat(new[] { (byte)code, version, (byte)(payload.Length >> 8), (byte)payload.Length })
                .Concat(payload).Concat(new byte[] { 0, (byte)id }).ToArray();
            // The CRC covers every byte before it, the id included. A byte changed after this line
            // leaves the CRC wrong.
            return frame.Concat(HashUtils.ComputeCrc(frame)).ToArray();
        }

        private static void Feed(BleMessage message, byte[] frame)
        {
            // WriteAnswer takes one byte per call, as bytes arrive from a link, and returns
            // whether the frame is now complete.
            var completed = frame.Select(message.WriteAnswer).ToArray();
            Assert.True(completed.Last());
            // Only the last byte may complete the message. A true earlier would mean the frame was
            // cut short.
            Assert.DoesNotContain(true, completed[..^1]);
        }

        [Fact]
        public void QueryIsFramedAndAnswerParsesIntoItsModel()
        {
            using var message = new InfoMessage(Device());
            message.ComposeMessage();
            var query = message.GetQueryMessage();

            // 4 board-id bytes, the code, four zero bytes, the query id and a 2-byte CRC make 12.
            Assert.Equal(12, query.Length);
            Assert.Equal(BoardId, query[..4]);
            Assert.Equal((byte)MessageCode.READ_INFO_REQ, query[4]);
            Assert.Equal(new byte[] { 0, 0, 0, 0 }, query[5..9]);
            Assert.Equal(message.QueryId, query[9]);
            Assert.Equal(HashUtils.ComputeCrc(query[..10]), query[10..]);

            // Version 1: optional hardware and bootloader versions, firmware type, build, two optional MACs.
            var payload = new byte[] { 1, (byte)'H', 0, 0, (byte)'S', (byte)'C', (byte)'4', 0, 0, 120, 1, 1, 2, 3, 4, 5, 6, 0 };
            Feed(message, Answer(MessageCode.READ_INFO_ANS, 1, payload, message.QueryId));
            var info = message.ParseMessage();

            Assert.Equal("H", info.HardwareVersion);
            Assert.Null(info.BootloaderVersion);
            Assert.Equal("SC4", info.FirmwareType);
            Assert.Equal(120, info.FirmwareBuild);
            Assert.Equal("01:02:03:04:05:06", info.WifiMac);
            Assert.Null(info.BluetoothMac);
        }

        [Fact]
        public void KoAnswersBecomeTheirTypedExceptions()
        {
            using var message = new DownloadMessage(Device());
            message.ComposeMessage(null, FileTransfer.DownloadType.WithHeaderToRemove);
            // This KO payload names the refused request, DO_DOWNLOAD_REQ, and parsing it throws
            // ResourceNotFound instead of giving a result.
            var notFound = new byte[] { 8, (byte)MessageCode.DO_DOWNLOAD_REQ, 0, 0 };
            Feed(message, Answer(MessageCode.KO, 0, notFound, message.QueryId));
            Assert.Throws<ResourceNotFound>(() => message.ParseMessage());

            using var upload = new UploadMessage(Device());
            upload.ComposeMessage(null, FileTransfer.UploadType.FwUpdate,
                new FileTransfer(null, 1, HashUtils.HashType.SHA256, new byte[32], HashUtils.SignatureType.SECP256R1_SHA256, new byte[64], null));
            var badSignature = new byte[] { 9, (byte)MessageCode.DO_UPLOAD_REQ, 0, 1, (byte)'x', 0, 2 };
            Feed(upload, Answer(MessageCode.KO, 0, badSignature, upload.QueryId));
            // The upload was described as SECP256R1_SHA256, yet the exception expects
            // SECP256R1_SHA512, so Expected comes from the KO payload.
            var e = Assert.Throws<InvalidSignature>(() => upload.ParseMessage());
            Assert.Equal(HashUtils.SignatureType.SECP256R1_SHA512, e.Expected);
            Assert.Equal((int)MessageCode.DO_UPLOAD_REQ, e.MessageCode);
        }

        [Fact]
        public void FramesWithBadCrcOrAnotherIdAreRefused()
        {
            using var message = new CheckSlavesMessage(Device());
            message.ComposeMessage();
            var frame = Answer(MessageCode.READ_SLAVES_ANS, 0, new byte[] { 1, 3, 12 }, message.QueryId);
            // XOR with 0xFF flips every bit of the last CRC byte, so that byte can never match.
            frame[^1] ^= 0xFF;
            Feed(message, frame);
            Assert.Throws<CorruptedMessageException>(() => message.ParseMessage());

            // The same message takes a new frame after a refused one. Here the CRC is right and
            // only the id differs, so the refusal comes from the id check.
            Feed(message, Answer(MessageCode.READ_SLAVES_ANS, 0, new byte[] { 1, 3, 12 }, message.QueryId + 1));
            var e = Assert.Throws<CorruptedMessageException>(() => message.ParseMessage());
            Assert.Contains("Wrong id", e.Message);

            // A start cut short by a new one: the frame that begins there is still found.
            Feed(message, BoardId[..2].Concat(Answer(MessageCode.READ_SLAVES_ANS, 0, new byte[] { 1, 3, 12 }, message.QueryId)).ToArray());
            Assert.NotNull(message.ParseMessage());
        }

        [Fact]
        public void AnswerOfAnotherCodeOrNewerVersionIsUnsupported()
        {
            using var message = new DiagnosticMessage(Device());
            message.ComposeMessage();
            // A frame whose code answers another request is refused, even with an empty payload.
            Feed(message, Answer(MessageCode.READ_INFO_ANS, 2, Array.Empty<byte>(), message.QueryId));
            Assert.Throws<UnsupportedMessageCode>(() => message.ParseMessage());

            // With the right code, version 3 is refused as unsupported.
            Feed(message, Answer(MessageCode.READ_DIAGNOSTICS_ANS, 3, Array.Empty<byte>(), message.QueryId));
            Assert.Throws<UnsupportedMessageVersion>(() => message.ParseMessage());
        }
    }
}
