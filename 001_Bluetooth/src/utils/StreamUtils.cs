/*
 * Extension helpers that treat a Stream as a reusable buffer and read and write the framed binary
 * values used by the Bluetooth data model. The position helpers (Remaining, Flip, Clear, ReadAt,
 * WriteAt) control where the next read or write happens. The framing helpers write a count, a
 * presence flag or a DataType tag before a payload, and each Read counterpart consumes the same
 * layout in the same order. The typed value methods carry integers as boxed int or long, which
 * lines up with StringExtensions.Parse. The plain static Read and Write wrappers can be passed as
 * method groups to the callback parameters.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Bluetooth.dataModel;
using Syroot.BinaryData;

namespace Bluetooth.utils
{
    public static class StreamUtils
    {
        /// <summary>
        /// Returns the number of bytes between the current position and the end. This is 0 at the
        /// end, and negative if Position was set past Length.
        /// </summary>
        public static long Remaining(this Stream stream)
        {
            return stream.Length - stream.Position;
        }
        public static bool HasRemaining(this Stream stream)
        {
            return (stream.Remaining() > 0);
        }

        public static void Rewind(this Stream stream)
        {
            stream.Seek(0, SeekOrigin.Begin);
        }
        /// <summary>
        /// Leaves an empty stream positioned at 0, ready to be written again.
        /// </summary>
        public static void Clear(this Stream stream)
        {
            stream.Rewind();
            stream.SetLength(0);
        }
        /// <summary>
        /// Ends the stream where writing stopped and moves back to the start for reading. For
        /// example, a reused stream of length 20 with 5 bytes just written ends up at length 5,
        /// position 0.
        /// </summary>
        public static void Flip(this Stream stream)
        {
            stream.SetLength(stream.Position);
            stream.Rewind();
        }

        /// <summary>
        /// The buffer is sized to the remaining bytes and filled by a single Read call starting at
        /// the current position.
        /// </summary>
        public static byte[] Read(this Stream stream)
        {
            var buf = new byte[stream.Remaining()];
            stream.Read(buf);
            return buf;
        }
        
        
        /// <returns>-1 if the value is unavailable</returns>
        public static int TryReadAt<S>(this S stream, long index, Func<S, int> readFun) where S : Stream
        {
            // With this overload, a stored value of -1 cannot be told apart from a failed read.
            // Use the overload with defaultVal when -1 is a valid value.
            return stream.TryReadAt(index, readFun, -1);
        }

        /// <summary>
        /// Any exception from seeking or from readFun yields defaultVal, and ReadAt's finally still
        /// restores the position.
        /// </summary>
        public static T TryReadAt<S, T>(this S stream, long index, Func<S, T> readFun, T defaultVal) where S : Stream
        {
            try
            {
                return stream.ReadAt(index, readFun);
            }
            catch (Exception)
            {
                return defaultVal;
            }
        }
        /// <summary>
        /// Reads at an absolute offset without moving the cursor. At position 10, ReadAt(2,
        /// readFun) reads from byte 2 and leaves the position at 10, even if readFun throws.
        /// </summary>
        public static T ReadAt<S, T>(this S stream, long index, Func<S, T> readFun) where S : Stream
        {
            var pos = stream.Position;
            stream.Position = index;
            try
            {
                return readFun(stream);
            }
            finally
            {
                stream.Position = pos;
            }
        }
        /// <summary>
        /// Uses the same save-and-restore as ReadAt, so bytes at an earlier offset can be
        /// overwritten while writing continues at the current position.
        /// </summary>
        public static void WriteAt<S, T>(this S stream, long index, T data, Action<S, T> writeFun) where S : Stream
        {
            var pos = stream.Position;
            stream.Position = index;
            try
            {
                writeFun(stream, data);
            }
            finally
            {
                stream.Position = pos;
            }
        }
        

        /// <summary>
        /// The layout is one count byte (0 to 255), followed by that many items read by
        /// readCallback.
        /// </summary>
        public static T[] ReadArray<S,T>(this S stream, Func<S, T> readCallback) where S:Stream
        {
            var length = stream.ReadByte();
            var arr = new T[length];
            
            for (var i = 0; i < arr.Length; i++)
            {
                arr[i] = readCallback(stream);
            }

            return arr;
        }
        public static void WriteArray<S, T>(this S stream, IEnumerable<T> values, Action<S, T> writeCallback) where S : Stream
        {
            // values is enumerated twice, once here for the count and again in the loop, so it
            // must yield the same items both times. For the bytes [7, 8] written with
            // StreamUtils.WriteByte, the output is 02 07 08.
            var length = values.Count();
            ObjectUtils.Assert(length <= 255, "Sequence too long");
            stream.WriteByte((byte) length);
            foreach (var val in values)
            {
                writeCallback(stream, val);
            }
        }
        

        /// <summary>
        /// A bool flag precedes the value. When the flag is false, nothing else is consumed and
        /// null is returned. ReadOptString and ReadOpt use the same flag and pair with the WriteOpt
        /// overloads.
        /// </summary>
        public static T ReadOptObj<T>(this BinaryStream stream, Func<BinaryStream, T> readCallback) where T:class
        {
            if (!stream.ReadBoolean())
            {
                return null;
            }
            return readCallback(stream);
        }
        public static string ReadOptString(this BinaryStream stream)
        {
            if (!stream.ReadBoolean())
            {
                return null;
            }
            return stream.ReadString();
        }
        public static T? ReadOpt<T>(this BinaryStream stream, Func<BinaryStream, T> readCallback) where T: struct
        {
            if (!stream.ReadBoolean())
            {
                return null;
            }
            return readCallback(stream);
        }
        public static void WriteOpt<T>(this BinaryStream stream, T? value, Action<BinaryStream, T> writeCallback) where T : struct
        {
            stream.WriteBoolean(value.HasValue);
            if (value.HasValue)
            {
                writeCallback(stream, value.Value);
            }
        }
        /// <summary>
        /// Overload for reference types: a null value writes only the false flag.
        /// </summary>
        public static void WriteOpt<S, T>(this S stream, T value, Action<S, T> writeCallback) where T : class where S : Stream
        {
            stream.WriteBoolean(value != null);
            if (value != null)
            {
                writeCallback(stream, value);
            }
        }
        

        /// <summary>
        /// The key is read before the value, matching WritePair's order.
        /// </summary>
        public static KeyValuePair<T, U> ReadPair<S, T, U>(this S stream, Func<S, T> readCallbackT, Func<S, U> readCallbackU) where S : Stream
        {
            var key = readCallbackT(stream);
            var value = readCallbackU(stream);
            return KeyValuePair.Create(key, value);
        }
        public static KeyValuePair<object, object> ReadPair(this BinaryStream stream)
        {
            // C# evaluates arguments left to right, so the first tagged value read becomes the
            // key.
            return KeyValuePair.Create(stream.ReadVariableType(), stream.ReadVariableType());
        }
        public static void WritePair<S, T, U>(this S stream, KeyValuePair<T, U> pair, Action<S, T> writeCallbackT, Action<S, U> writeCallbackU) where S : Stream
        {
            writeCallbackT(stream, pair.Key);
            writeCallbackU(stream, pair.Value);
        }
        public static void WritePair(this BinaryStream stream, KeyValuePair<object, object> pair, DataType key, DataType value)
        {
            stream.WriteVariableType(pair.Key, key);
            stream.WriteVariableType(pair.Value, value);
        }


        /// <summary>
        /// No count is read here. The caller passes length and must already have consumed any
        /// count, matching WriteMap, which writes the pairs without one. A repeated key keeps the
        /// last value read.
        /// </summary>
        public static Dictionary<T, U> ReadMap<S, T, U>(this S stream, int length, Func<S, T> readCallbackT, Func<S, U> readCallbackU) where S:Stream
        {
            var map = new Dictionary<T, U>();
            for (var i = 0; i < length; i++)
            {
                var key = readCallbackT(stream);
                var value = readCallbackU(stream);
                map[key] = value;
            }

            return map;
        }
        public static Dictionary<object, object> ReadMap(this BinaryStream stream, int length)
        {
            var map = new Dictionary<object, object>();
            for (var i = 0; i < length; i++)
            {
                var pair = stream.ReadPair();
                // A pair whose key was tagged NULL is still read, keeping the stream aligned, but
                // it is dropped because Dictionary does not accept null keys.
                if (pair.Key != null)
                {
                    map[pair.Key] = pair.Value;
                }
            }

            return map;
        }
        public static void WriteMap<S, T, U>(this S stream, Dictionary<T, U> map, Action<S, T> writeCallbackT, Action<S, U> writeCallbackU) where S : Stream
        {
            foreach (var pair in map)
            {
                stream.WritePair(pair, writeCallbackT, writeCallbackU);
            }
        }
        /// <summary>
        /// Every key is written with the key tag and every value with the value tag, each as a tag
        /// byte followed by its payload.
        /// </summary>
        public static void WriteMap(this BinaryStream stream, Dictionary<object, object> map, DataType key, DataType value)
        {
            foreach (var pair in map)
            {
                stream.WritePair(pair, key, value);
            }
        }


        /// <summary>
        /// The format is one DataType tag byte, then the payload for that type; NULL has no
        /// payload. INT_8, INT_16, UINT_16 and UINT_32 come back as the stream's own sbyte, short,
        /// ushort and uint, unlike the int and long that ReadVariableLenType returns. Tags without
        /// a case, such as BYTES or FLOAT, throw NotSupportedException after the tag byte has been
        /// consumed.
        /// </summary>
        public static object ReadVariableType(this BinaryStream stream)
        {
            object value;
            switch (ObjectUtils.ToEnum<DataType>(stream.ReadByte()))
            {
                case DataType.INT_8:
                    value = stream.ReadSByte();
                    break;
                case DataType.INT_16:
                    value = stream.ReadInt16();
                    break;
                case DataType.INT_32:
                    value = stream.ReadInt32();
                    break;
                case DataType.UINT_8:
                    value = stream.ReadByte();
                    break;
                case DataType.UINT_16:
                    value = stream.ReadUInt16();
                    break;
                case DataType.UINT_32:
                    value = stream.ReadUInt32();
                    break;
                case DataType.C_STRING:
                    value = stream.ReadString();
                    break;
                case DataType.BOOL:
                    value = stream.ReadBoolean();
                    break;
                case DataType.NULL:
                    value = null;
                    break;
                default:
                    throw new NotSupportedException("Unsupported data type");
            }

            return value;
        }
        /// <summary>
        /// value must be a boxed int for INT_8, INT_16, INT_32, UINT_8 and UINT_16, and a boxed
        /// long for UINT_32, because unboxing needs the exact type; StringExtensions.Parse returns
        /// exactly those types. The narrowing to the wire size happens in the int and long
        /// extension overloads further down.
        /// </summary>
        public static void WriteVariableType(this BinaryStream stream, object value, DataType type)
        {
            stream.WriteByte((byte) type);
            switch (type)
            {
                case DataType.INT_8:
                    WriteSByte(stream, (int) value);
                    return;
                case DataType.INT_16:
                    WriteInt16(stream, (int) value);
                    return;
                case DataType.INT_32:
                    stream.WriteInt32((int) value);
                    return;
                case DataType.UINT_8:
                    WriteByte(stream, (int) value);
                    return;
                case DataType.UINT_16:
                    WriteUInt16(stream, (int) value);
                    return;
                case DataType.UINT_32:
                    WriteUInt32(stream, (long) value);
                    return;
                case DataType.C_STRING:
                    stream.WriteString((string) value);
                    return;
                case DataType.BOOL:
                    stream.WriteBoolean((bool) value);
                    return;
                case DataType.NULL:
                    return;
                default:
                    throw new NotSupportedException($"Unsupported data type {type}");
            }
        }


        /// <summary>
        /// Unlike ReadVariableType, the type comes from the caller, and the stream holds a length
        /// byte and then the payload. The length must equal the type's size (1, 2 or 4, and 0 for
        /// NULL) or the assertion fails; for C_STRING it is passed to ReadString as the string
        /// length. Integers are widened to int, or to long for UINT_32, the same boxed types
        /// WriteVariableLenType unboxes.
        /// </summary>
        public static object ReadVariableLenType(this BinaryStream stream, DataType type)
        {
            var length = stream.ReadByte();
            switch (type)
            {
                case DataType.INT_8:
                    ObjectUtils.Assert(length == 1, $"Data has not type {type}");
                    return (int) stream.ReadSByte();
                case DataType.INT_16:
                    ObjectUtils.Assert(length == 2, $"Data has not type {type}");
                    return (int) stream.ReadInt16();
                case DataType.INT_32:
                    ObjectUtils.Assert(length == 4, $"Data has not type {type}");
                    return stream.ReadInt32();
                case DataType.UINT_8:
                    ObjectUtils.Assert(length == 1, $"Data has not type {type}");
                    return stream.ReadByte();
                case DataType.UINT_16:
                    ObjectUtils.Assert(length == 2, $"Data has not type {type}");
                    return (int) stream.ReadUInt16();
                case DataType.UINT_32:
                    ObjectUtils.Assert(length == 4, $"Data has not type {type}");
                    return (long) stream.ReadUInt32();
                case DataType.C_STRING:
                    return stream.ReadString(length);
                case DataType.BOOL:
                    ObjectUtils.Assert(length == 1, $"Data has not type {type}");
                    return stream.ReadBoolean();
                case DataType.NULL:
                    ObjectUtils.Assert(length == 0, $"Data has not type {type}");
                    return null;
                default:
                    throw new NotSupportedException($"Unsupported data type {type}");
            }
        }
        public static void WriteVariableLenType(this BinaryStream stream, object value, DataType type)
        {
            // A null value of any type is written as a single zero length byte, which
            // ReadVariableLenType turns back into null only when read as NULL.
            if (value == null)
            {
                stream.WriteByte(0);
                return;
            }

            switch (type)
            {
                case DataType.INT_8:
                    stream.WriteByte(1);
                    WriteSByte(stream, (int) value);
                    return;
                case DataType.INT_16:
                    stream.WriteByte(2);
                    WriteInt16(stream, (int) value);
                    return;
                case DataType.INT_32:
                    stream.WriteByte(4);
                    stream.WriteInt32((int) value);
                    return;
                case DataType.UINT_8:
                    stream.WriteByte(1);
                    WriteByte(stream, (int) value);
                    return;
                case DataType.UINT_16:
                    stream.WriteByte(2);
                    WriteUInt16(stream, (int) value);
                    return;
                case DataType.UINT_32:
                    stream.WriteByte(4);
                    WriteUInt32(stream, (long) value);
                    return;
                case DataType.C_STRING:
                    // StringCoding.ByteCharCount puts the string's length in one byte before its
                    // characters, written with the stream's encoding. ReadVariableLenType reads
                    // that byte as its length and hands it to ReadString.
                    StreamExtensions.WriteString(stream, (string) value, StringCoding.ByteCharCount, stream.Encoding, stream.ByteConverter);
                    return;
                case DataType.BOOL:
                    stream.WriteByte(1);
                    stream.WriteBoolean((bool) value);
                    return;
                case DataType.NULL:
                    stream.WriteByte(0);
                    return;
                default:
                    throw new NotSupportedException($"Unsupported data type {type}");
            }
        }


        public static IpData ReadIp(this BinaryStream stream)
        {
            var ip = string.Join(".", stream.ReadBytes(4).Select(b => b.ToString()));
            var mask = string.Join(".", stream.ReadBytes(4).Select(b => b.ToString()));
            var gateway = string.Join(".", stream.ReadBytes(4).Select(b => b.ToString()));
            return new IpData(ip, mask, gateway);
        }
        /// <summary>
        /// Each part is split on dots and parsed as a decimal byte, in the order ReadIp expects. A
        /// part above 255 or a non-numeric part makes byte.Parse throw.
        /// </summary>
        public static void WriteIp(this BinaryStream stream, IpData ip)
        {
            stream.WriteBytes(ip.Ip.Split('.').Select(num => byte.Parse(num, NumberStyles.Integer)).ToArray());
            stream.WriteBytes(ip.Mask.Split('.').Select(num => byte.Parse(num, NumberStyles.Integer)).ToArray());
            stream.WriteBytes(ip.Gateway.Split('.').Select(num => byte.Parse(num, NumberStyles.Integer)).ToArray());
        }

        public static string ReadMac(this BinaryStream stream)
        {
            // Six bytes as lower-case two-digit hex joined by colons, for example
            // 00:1a:2b:3c:4d:5e.
            return string.Join(":", stream.ReadBytes(6).Select(b => b.ToString("x2")));
        }
        public static void WriteMac(this BinaryStream stream, string mac)
        {
            // CheckMac rejects anything other than six colon-separated hex pairs before byte.Parse
            // sees the string.
            mac.CheckMac();
            stream.WriteBytes(mac.Split(':').Select(hex => byte.Parse(hex, NumberStyles.HexNumber)).ToArray());
        }


        /// <summary>
        /// These int and long overloads narrow the value through ConvertUtils and then write the
        /// fixed-size type. WriteVariableType and WriteVariableLenType call them with the unboxed
        /// int or long.
        /// </summary>
        public static void WriteByte(this BinaryStream stream, int val)
        {
            stream.WriteByte(ConvertUtils.Int2UByte(val));
        }
        public static void WriteSByte(this BinaryStream stream, int val)
        {
            stream.WriteSByte(ConvertUtils.Int2SByte(val));
        }
        public static void WriteInt16(this BinaryStream stream, int val)
        {
            stream.WriteInt16(ConvertUtils.Int2Short(val));
        }
        public static void WriteUInt16(this BinaryStream stream, int val)
        {
            stream.WriteUInt16(ConvertUtils.Int2UShort(val));
        }
        public static void WriteInt32(this BinaryStream stream, long val)
        {
            stream.WriteInt32(ConvertUtils.Long2Int(val));
        }
        public static void WriteUInt32(this BinaryStream stream, long val)
        {
            stream.WriteUInt32(ConvertUtils.Long2UInt(val));
        }

        /// <summary>
        /// The Ex readers widen their result to int or long, so they fit Func&lt;BinaryStream,
        /// int&gt; or Func&lt;BinaryStream, long&gt; callbacks such as the int TryReadAt overload.
        /// </summary>
        public static int ReadByteEx(this BinaryStream stream)
        {
            return stream.Read1Byte();
        }
        public static int ReadSByteEx(this BinaryStream stream)
        {
            return stream.ReadSByte();
        }
        public static int ReadInt16Ex(this BinaryStream stream)
        {
            return stream.ReadInt16();
        }
        public static int ReadUInt16Ex(this BinaryStream stream)
        {
            return stream.ReadUInt16();
        }
        public static long ReadInt32Ex(this BinaryStream stream)
        {
            return stream.ReadInt32();
        }
        public static long ReadUInt32Ex(this BinaryStream stream)
        {
            return stream.ReadUInt32();
        }


        /// <summary>
        /// Plain static wrappers with exact parameter types, so they can be passed as method groups
        /// to the Action&lt;S, T&gt; callbacks of WriteArray, WriteOpt, WritePair and WriteMap.
        /// </summary>
        public static void WriteByte(BinaryStream stream, byte val)
        {
            stream.WriteByte(val);
        }
        public static void WriteSByte(BinaryStream stream, sbyte val)
        {
            stream.WriteSByte(val);
        }
        public static void WriteInt16(BinaryStream stream, short val)
        {
            stream.WriteInt16(val);
        }
        public static void WriteUInt16(BinaryStream stream, ushort val)
        {
            stream.WriteUInt16(val);
        }
        public static void WriteInt32(BinaryStream stream, int val)
        {
            stream.WriteInt32(val);
        }
        public static void WriteUInt32(BinaryStream stream, uint val)
        {
            stream.WriteUInt32(val);
        }
        public static void WriteInt64(BinaryStream stream, long val)
        {
            stream.WriteInt64(val);
        }
        public static void WriteUInt64(BinaryStream stream, ulong val)
        {
            stream.WriteUInt64(val);
        }
        public static void WriteSingle(BinaryStream stream, float val)
        {
            stream.WriteSingle(val);
        }
        public static void WriteDouble(BinaryStream stream, double val)
        {
            stream.WriteDouble(val);
        }
        public static void WriteBoolean(BinaryStream stream, bool val)
        {
            stream.WriteBoolean(val);
        }
        public static void WriteDateTime(BinaryStream stream, DateTime val)
        {
            stream.WriteDateTime(val);
        }
        public static void WriteString(BinaryStream stream, string val)
        {
            stream.WriteString(val);
        }

        /// <summary>
        /// Reading counterparts for the Func&lt;S, T&gt; callbacks of ReadArray, ReadOpt, ReadPair
        /// and ReadMap. ReadByte goes through Read1Byte to get a byte-typed result.
        /// </summary>
        public static byte ReadByte(BinaryStream stream)
        {
            return stream.Read1Byte();
        }
        public static sbyte ReadSByte(BinaryStream stream)
        {
            return stream.ReadSByte();
        }
        public static short ReadInt16(BinaryStream stream)
        {
            return stream.ReadInt16();
        }
        public static ushort ReadUInt16(BinaryStream stream)
        {
            return stream.ReadUInt16();
        }
        public static int ReadInt32(BinaryStream stream)
        {
            return stream.ReadInt32();
        }
        public static uint ReadUInt32(BinaryStream stream)
        {
            return stream.ReadUInt32();
        }
        public static long ReadInt64(BinaryStream stream)
        {
            return stream.ReadInt64();
        }
        public static ulong ReadUInt64(BinaryStream stream)
        {
            return stream.ReadUInt64();
        }
        public static float ReadSingle(BinaryStream stream)
        {
            return stream.ReadSingle();
        }
        public static double ReadDouble(BinaryStream stream)
        {
            return stream.ReadDouble();
        }
        public static bool ReadBoolean(BinaryStream stream)
        {
            return stream.ReadBoolean();
        }
        public static DateTime ReadDateTime(BinaryStream stream)
        {
            return stream.ReadDateTime();
        }
        public static string ReadString(BinaryStream stream)
        {
            return stream.ReadString();
        }


        /// <summary>
        /// Tags are written as one byte by the casts in WriteVariableType, and NULL at 0xFF still
        /// fits. The read and write switches above handle only the integer tags up to 32 bits,
        /// BOOL, C_STRING and NULL; the rest throw NotSupportedException there, although
        /// StringExtensions.Parse accepts them.
        /// </summary>
        public enum DataType: int
        {
            //datatype                   shared         | write with fixed length  | calvoria specific
            INT_8             = 0x00, // signed.variable | small.variable          | |
            INT_16            = 0x01, // signed.variable | small.variable          | |
            INT_32            = 0x02, // signed.variable | small.variable          | |
            INT_64            = 0x03, // signed.variable | small.variable          | | Not implemented (not used in Calvoria API)
            UINT_8            = 0x04, // Byte primitive  | small.variable          | |
            UINT_16           = 0x05, // LSB16           | small.variable          | |
            UINT_32           = 0x06, // LSB32           | small.variable          | |
            UINT_64           = 0x07, // LSB64           | small.variable          | | Not implemented (not used in Calvoria API)
            FLOAT             = 0x08, // LSFloat         |                         | | Not implemented (not used in Calvoria API)
            DOUBLE            = 0x09, // LSDouble        |                         | | Not implemented (not used in Calvoria API)
            BOOL              = 0x10, // Bool            | small.variable          | | take zero or one as value.
            C_STRING          = 0x20, // Null-Terminated | Small-Count-prepended   | | values consist of any character except null.
            BYTES             = 0x30, // raw bytes       | Count-prepended         | |
            NULL              = 0xFF, // undefined       |                         | |

            // Names the app uses for the same tags: 16-bit unsigned, and 16-bit signed (offsets).
            UINT16            = UINT_16,
            U_16_INT          = INT_16,
            
        }
    }
}
