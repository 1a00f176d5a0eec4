using System;
using System.IO;
using Bluetooth.utils;

namespace Bluetooth.dataModel
{
    /// <summary>
    /// A file sent to or read from a device, with its hash and, when signed, its signature (both
    /// held as base64).
    /// </summary>
    public class FileTransfer : IBleData
    {
        public enum UploadType : byte
        {
            FwUpdate = 0,
            THERMOSTAT_CONFIG = 1
        }

        public enum DownloadType : byte
        {
            /// <summary>The device log, sent with a header that the server removes.</summary>
            WithHeaderToRemove = 0
        }

        public FileInfo File { get; }
        public long FileSize { get; }
        public HashUtils.HashType FileHashType { get; }
        public string FileHash { get; }
        public HashUtils.SignatureType? SignatureType { get; }
        public string Signature { get; }

        /// <summary>The downloaded bytes when no file was given; empty otherwise.</summary>
        public byte[] RawPacket { get; }

        public bool IsSigned => SignatureType.HasValue && !string.IsNullOrEmpty(Signature);

        /// <summary>
        /// A file to upload: its size and SHA-256 hash are read from the file.
        /// </summary>
        public FileTransfer(FileInfo file, HashUtils.SignatureType? signatureType, string signature)
        {
            File = file;
            FileSize = file.Length;
            FileHashType = HashUtils.HashType.SHA256;
            FileHash = HashUtils.ComputeHash(FileHashType, System.IO.File.ReadAllBytes(file.FullName)).ToBase64();
            SignatureType = signatureType;
            Signature = signature;
            RawPacket = Array.Empty<byte>();
        }

        public FileTransfer(FileInfo file, long fileSize, HashUtils.HashType hashType, byte[] hash,
            HashUtils.SignatureType signatureType, byte[] signature, byte[] rawPacket)
        {
            File = file;
            FileSize = fileSize;
            FileHashType = hashType;
            FileHash = hash.ToBase64();
            SignatureType = signatureType;
            Signature = signature.ToBase64();
            RawPacket = rawPacket;
        }

        public override string ToString()
        {
            return ObjectUtils.ToString(this, true, nameof(RawPacket));
        }
    }

    public class UploadParams : IBleData
    {
        /// <summary>Bytes the device takes in one DATA message.</summary>
        public int PacketSize { get; }

        /// <summary>Where the upload starts in the file: what the device already holds.</summary>
        public long Offset { get; }

        public UploadParams(ushort packetSize, uint offset)
        {
            PacketSize = packetSize;
            Offset = offset;
        }

        public override string ToString()
        {
            return ObjectUtils.ToString(this, true);
        }
    }

    public class DownloadParams : IBleData
    {
        public HashUtils.HashType HashType { get; }
        public byte[] Hash { get; }
        public HashUtils.SignatureType SignatureType { get; }
        public byte[] Signature { get; }

        public DownloadParams(HashUtils.HashType hashType, byte[] hash, HashUtils.SignatureType signatureType,
            byte[] signature)
        {
            HashType = hashType;
            Hash = hash;
            SignatureType = signatureType;
            Signature = signature;
        }

        public override string ToString()
        {
            return ObjectUtils.ToString(this, true);
        }
    }

    /// <summary>
    /// An answer's payload kept as received, to be handed on.
    /// </summary>
    public class ForwardableBleData : IBleData
    {
        public byte[] RawPacket { get; }

        public ForwardableBleData(byte[] rawPacket)
        {
            RawPacket = rawPacket;
        }
    }
}
