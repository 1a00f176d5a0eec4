/*
 * Holds an IPv4 address, subnet mask and gateway as strings, each passed through
 * StringExtensions.CheckIp before being stored. Instances never change after construction and
 * compare by value over all three fields.
 */
using System;
using Bluetooth.utils;

namespace Bluetooth.dataModel
{
    public class IpData
    {
        public string Ip { get; }
        public string Mask { get; }
        public string Gateway { get; }

        public IpData(string ip, string mask, string gateway)
        {
            StringExtensions.CheckIp(ip);
            StringExtensions.CheckIp(mask);
            StringExtensions.CheckIp(gateway);
            Ip = ip;
            Mask = mask;
            Gateway = gateway;
        }

        public bool IsValid()
        {
            return !(Ip.Equals("0.0.0.0") && 
                     Mask.Equals("0.0.0.0") && 
                     Gateway.Equals("0.0.0.0"));
        }

        public override string ToString()
        {
            return ObjectUtils.ToString(this, true);
        }
        
        protected bool Equals(IpData other)
        {
            return Ip == other.Ip 
                   && Mask == other.Mask 
                   && Gateway == other.Gateway;
        }

        public override bool Equals(object obj)
        {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Exact type match means an instance of a derived class never equals a base IpData,
            // even with identical fields.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((IpData) obj);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Ip, Mask, Gateway);
        }
    }
}
