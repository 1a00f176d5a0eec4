/*
 * Describes a Wi-Fi network configuration: the SSID, a password hash, the addressing mode with
 * optional static IP data, and the last test status and error. The public constructor builds new
 * settings from a plaintext password and stores a SHA-256 hash of its UTF-8 bytes. The internal
 * constructor rebuilds settings from an existing hash, status and error. Equality and hashing use
 * the password hash rather than the plaintext, so objects built either way compare equal when
 * their hashes match.
 */
using System;
using System.Linq;
using System.Text;
using Bluetooth.utils;

namespace Bluetooth.dataModel
{
    public class WifiSettings : IBleData
    {
        public enum TestStatus
        {
            OK,
            ERROR,
            SETUP_FORCED,
            IN_PROGRESS,
            NEVER_DONE
        }

        public enum ErrorType
        {
            UNKNOWN,
            AP_CONN_TIMEOUT,
            WRONG_PASSWORD,
            AP_NOT_FOUND,
            AP_CONN_FAILED,
            SERVER_CONN_FAILED,
            SERVER_COMM_FAILED
        }

        public enum IpModeType
        {
            DHCP,
            IPV4
        }

        public string Ssid { get; }
        public string Password { get; }
        public byte[] PasswordHash { get; }
        public IpModeType IpMode { get; }
        public IpData StaticIp { get; }
        public TestStatus Status { get; }
        public ErrorType? Error { get; }

        /// <summary>
        /// Performs no length or static-IP checks. Password is left empty because only the hash is
        /// known here.
        /// </summary>
        internal WifiSettings(string ssid, byte[] passwordHash, IpModeType ipMode, IpData staticIp, TestStatus status,
            ErrorType? error)
        {
            Ssid = ssid;
            Password = "";
            PasswordHash = passwordHash;
            IpMode = ipMode;
            StaticIp = staticIp;
            Status = status;
            Error = error;
        }

        public WifiSettings(string ssid, string password, IpModeType ipMode, IpData staticIp = null)
        {
            // Both lengths are counted in UTF-16 characters and must be at most 31.
            ObjectUtils.Assert(ssid.Length < 32, "Ssid too long");
            ObjectUtils.Assert(password.Length < 32, "Password too long");
            // IpModeType 0 is DHCP, so IPV4 mode requires staticIp to be non-null.
            ObjectUtils.Assert(ipMode == 0 || staticIp != null, "Missing static Ip settings");
            Ssid = ssid;
            Password = password;
            PasswordHash = HashUtils.ComputeHash(HashUtils.HashType.SHA256, Encoding.UTF8.GetBytes(password));
            IpMode = ipMode;
            StaticIp = staticIp;
            Status = TestStatus.NEVER_DONE;
        }

        public override string ToString()
        {
            return ObjectUtils.ToString(this, true, "Password");
        }

        protected bool Equals(WifiSettings other)
        {
            // Compares hash bytes by content. Status and Error take no part in equality.
            return Ssid == other.Ssid 
                   && PasswordHash.SequenceEqual(other.PasswordHash) 
                   && IpMode == other.IpMode 
                   && Equals(StaticIp, other.StaticIp);
        }

        public override bool Equals(object obj)
        {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((WifiSettings) obj);
        }

        public override int GetHashCode()
        {
            // Hashing byte by byte keeps equal-content arrays on equal hash codes, matching
            // SequenceEqual. A null hash contributes an empty combination.
            var passwordHashCode = new HashCode();
            if (PasswordHash != null)
                foreach (var b in PasswordHash) passwordHashCode.Add(b);
            return HashCode.Combine(Ssid, passwordHashCode.ToHashCode(), (int)IpMode, StaticIp);
        }
    }
}
