// Stand-in for Syroot.BinaryData's BinaryStream (the package is not served here): a Stream over a
// base stream that reads and writes numbers in the chosen byte order, booleans as one byte, dates
// as C time (seconds since 1970 in 32 bits) and zero-terminated strings.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Syroot.BinaryData
{
    public enum BooleanCoding
    {
        Byte
    }

    public enum DateTimeCoding
    {
        CTime
    }

    public enum StringCoding
    {
        ByteCharCount,
        ZeroTerminated
    }

    public sealed class ByteConverter
    {
        public static readonly ByteConverter Big = new ByteConverter(false);
        public static readonly ByteConverter Little = new ByteConverter(true);

        private readonly bool _little;

        private ByteConverter(bool little)
        {
            _little = little;
        }

        internal void Order(byte[] bytes)
        {
            if (BitConverter.IsLittleEndian != _little)
                Array.Reverse(bytes);
        }
    }

    public class BinaryStream : Stream
    {
        private static readonly DateTime CTimeBase = new DateTime(1970, 1, 1);

        public Stream BaseStream { get; }
        public ByteConverter ByteConverter { get; }
        public Encoding Encoding { get; }
        public BooleanCoding BooleanCoding { get; }
        public DateTimeCoding DateTimeCoding { get; }
        public StringCoding StringCoding { get; }

        public BinaryStream(Stream baseStream, ByteConverter converter, Encoding encoding,
            BooleanCoding booleanCoding, DateTimeCoding dateTimeCoding, StringCoding stringCoding)
        {
            BaseStream = baseStream;
            ByteConverter = converter;
            Encoding = encoding;
            BooleanCoding = booleanCoding;
            DateTimeCoding = dateTimeCoding;
            StringCoding = stringCoding;
        }

        #region Stream

        public override bool CanRead => BaseStream.CanRead;
        public override bool CanSeek => BaseStream.CanSeek;
        public override bool CanWrite => BaseStream.CanWrite;
        public override long Length => BaseStream.Length;

        public override long Position
        {
            get => BaseStream.Position;
            set => BaseStream.Position = value;
        }

        public override void Flush() => BaseStream.Flush();
        public override int Read(byte[] buffer, int offset, int count) => BaseStream.Read(buffer, offset, count);
        public override long Seek(long offset, SeekOrigin origin) => BaseStream.Seek(offset, origin);
        public override void SetLength(long value) => BaseStream.SetLength(value);
        public override void Write(byte[] buffer, int offset, int count) => BaseStream.Write(buffer, offset, count);

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                BaseStream.Dispose();
            base.Dispose(disposing);
        }

        #endregion

        #region Reading

        public byte[] ReadBytes(int count) => StreamExtensions.ReadBytes(this, count);

        public byte Read1Byte() => ReadBytes(1)[0];

        public sbyte ReadSByte() => (sbyte)Read1Byte();

        public bool ReadBoolean() => Read1Byte() != 0;

        public short ReadInt16() => BitConverter.ToInt16(ReadOrdered(2));
        public ushort ReadUInt16() => BitConverter.ToUInt16(ReadOrdered(2));
        public int ReadInt32() => BitConverter.ToInt32(ReadOrdered(4));
        public uint ReadUInt32() => BitConverter.ToUInt32(ReadOrdered(4));
        public long ReadInt64() => BitConverter.ToInt64(ReadOrdered(8));
        public ulong ReadUInt64() => BitConverter.ToUInt64(ReadOrdered(8));
        public float ReadSingle() => BitConverter.ToSingle(ReadOrdered(4));
        public double ReadDouble() => BitConverter.ToDouble(ReadOrdered(8));

        public DateTime ReadDateTime() => CTimeBase.AddSeconds(ReadUInt32());

        /// <summary>Reads UTF-8 bytes up to a zero byte, which is consumed.</summary>
        public string ReadString()
        {
            // The parameterless ReadString always reads a zero-terminated string decoded with
            // Encoding, whatever StringCoding the stream was built with, whereas Syroot's stream
            // reads it in its own StringCoding. The WriteString below does honour StringCoding, so
            // ByteCharCount text written here does not read back through this method.
            var bytes = new List<byte>();
            byte b;
            while ((b = Read1Byte()) != 0)
                bytes.Add(b);
            return Encoding.GetString(bytes.ToArray());
        }

        /// <summary>Reads exactly <paramref name="length"/> characters.</summary>
        public string ReadString(int length)
        {
            var decoder = Encoding.GetDecoder();
            var sb = new StringBuilder(length);
            var chars = new char[2];
            while (sb.Length < length)
            {
                var n = decoder.GetChars(new[] { Read1Byte() }, 0, 1, chars, 0);
                sb.Append(chars, 0, n);
            }
            return sb.ToString();
        }

        private byte[] ReadOrdered(int size)
        {
            var bytes = ReadBytes(size);
            ByteConverter.Order(bytes);
            return bytes;
        }

        #endregion

        #region Writing

        public void WriteBytes(byte[] bytes) => Write(bytes, 0, bytes.Length);

        public void WriteSByte(sbyte value) => WriteByte((byte)value);

        public void WriteBoolean(bool value) => WriteByte((byte)(value ? 1 : 0));

        public void WriteInt16(short value) => WriteOrdered(BitConverter.GetBytes(value));
        public void WriteUInt16(ushort value) => WriteOrdered(BitConverter.GetBytes(value));
        public void WriteInt32(int value) => WriteOrdered(BitConverter.GetBytes(value));
        public void WriteUInt32(uint value) => WriteOrdered(BitConverter.GetBytes(value));
        public void WriteInt64(long value) => WriteOrdered(BitConverter.GetBytes(value));
        public void WriteUInt64(ulong value) => WriteOrdered(BitConverter.GetBytes(value));
        public void WriteSingle(float value) => WriteOrdered(BitConverter.GetBytes(value));
        public void WriteDouble(double value) => WriteOrdered(BitConverter.GetBytes(value));

        public void WriteDateTime(DateTime value) => WriteUInt32(checked((uint)(value - CTimeBase).TotalSeconds));

        public void WriteString(string value) =>
            StreamExtensions.WriteString(this, value, StringCoding, Encoding, ByteConverter);

        private void WriteOrdered(byte[] bytes)
        {
            ByteConverter.Order(bytes);
            WriteBytes(bytes);
        }

        #endregion
    }

    public static class StreamExtensions
    {
        /// <summary>Reads exactly <paramref name="count"/> bytes or throws EndOfStreamException.</summary>
        public static byte[] ReadBytes(this Stream stream, int count)
        {
            var bytes = new byte[count];
            var read = 0;
            while (read < count)
            {
                var n = stream.Read(bytes, read, count - read);
                if (n <= 0)
                    throw new EndOfStreamException($"{count} bytes expected, {read} available");
                read += n;
            }
            return bytes;
        }

        public static void WriteBoolean(this Stream stream, bool value, BooleanCoding coding = BooleanCoding.Byte)
        {
            // The coding argument is ignored and exactly one byte (1 or 0) is always written,
            // which matches Byte, the only value this stub's enum has. Syroot writes the width
            // that the coding names.
            stream.WriteByte((byte)(value ? 1 : 0));
        }

        public static void WriteString(Stream stream, string value, StringCoding coding, Encoding encoding,
            ByteConverter converter)
        {
            var bytes = encoding.GetBytes(value);
            switch (coding)
            {
                case StringCoding.ByteCharCount:
                    stream.WriteByte(checked((byte)value.Length));
                    stream.Write(bytes, 0, bytes.Length);
                    break;
                case StringCoding.ZeroTerminated:
                    stream.Write(bytes, 0, bytes.Length);
                    stream.WriteByte(0);
                    break;
                default:
                    throw new NotSupportedException($"String coding {coding}");
            }
        }
    }
}
