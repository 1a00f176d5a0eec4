using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace Bluetooth.utils
{
    public static class HashUtils
    {
        public enum HashType : byte
        {
            SHA256 = 1,
            SHA512 = 2
        }

        /// <summary>ECDSA on the P-256 curve; the signature is r and s, 32 bytes each.</summary>
        public enum SignatureType : byte
        {
            SECP256R1_SHA256 = 1,
            SECP256R1_SHA512 = 2
        }

        private const ushort CRC_POLYNOMIAL = 0x1021;
        private const ushort CRC_INITIAL = 0xFFFF;

        /// <returns>the length in bytes of a hash of this type</returns>
        public static int Size(this HashType type) => type switch
        {
            HashType.SHA256 => 32,
            HashType.SHA512 => 64,
            _ => throw new ArgumentOutOfRangeException(nameof(type), type, null)
        };

        /// <returns>the length in bytes of a signature of this type</returns>
        public static int Size(this SignatureType type) => type switch
        {
            SignatureType.SECP256R1_SHA256 => 64,
            SignatureType.SECP256R1_SHA512 => 64,
            _ => throw new ArgumentOutOfRangeException(nameof(type), type, null)
        };

        /// <summary>
        /// CRC-16 of a frame (polynomial 0x1021, initial value 0xFFFF, no reflection), most
        /// significant byte first.
        /// </summary>
        public static byte[] ComputeCrc(byte[] data)
        {
            ushort crc = CRC_INITIAL;
            foreach (var b in data)
            {
                crc ^= (ushort)(b << 8);
                for (var i = 0; i < 8; i++)
                {
                    crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ CRC_POLYNOMIAL) : (ushort)(crc << 1);
                }
            }

            return new[] { (byte)(crc >> 8), (byte)crc };
        }

        public static bool CheckCrc(byte[] data, byte[] crc)
        {
            return ComputeCrc(data).SequenceEqual(crc);
        }

        public static byte[] ComputeHash(HashType type, byte[] data)
        {
            return type switch
            {
                HashType.SHA256 => SHA256.HashData(data),
                HashType.SHA512 => SHA512.HashData(data),
                _ => throw new ArgumentOutOfRangeException(nameof(type), type, null)
            };
        }

        /// <summary>Hashes the stream from its current position to its end.</summary>
        public static bool CheckHash(HashType type, Stream stream, byte[] hash)
        {
            var computed = type switch
            {
                HashType.SHA256 => SHA256.HashData(stream),
                HashType.SHA512 => SHA512.HashData(stream),
                _ => throw new ArgumentOutOfRangeException(nameof(type), type, null)
            };
            return computed.SequenceEqual(hash);
        }
    }
}
