using System;
using System.Runtime.Serialization;

namespace Telneria.Models.Api.LocationsModels
{
    /// <summary>What identifies a location: its names, owner, address, position and contacts.</summary>
    [DataContract]
    public class LocationCore
    {
        [DataMember]
        public string guid { get; set; }

        [DataMember]
        public string code { get; set; }

        [DataMember]
        public string name { get; set; }

        [DataMember]
        public Address address { get; set; }

        [DataMember]
        public GeoPosition geoPosition { get; set; }

        /// <summary>IANA name, e.g. "Europe/Rome".</summary>
        [DataMember]
        public string timezoneName { get; set; }

        [DataMember]
        public LocationType type { get; set; }

        [DataMember]
        public string dataOwnerGuid { get; set; }

        [DataMember]
        public string dataOwnerName { get; set; }

        [DataMember]
        public string email { get; set; }

        [DataMember]
        public string phoneNumber { get; set; }

        public string BaseDisplayName => !string.IsNullOrEmpty(name) ? name : code;

        /// <summary>The name of the location's type, e.g. "Bar".</summary>
        public string LocationType => type?.name;

        /// <summary>The same location, whichever answer it came from (lists hide a location by it).</summary>
        public override bool Equals(object obj) => obj is LocationCore other && guid != null && guid == other.guid;

        public override int GetHashCode() => guid?.GetHashCode() ?? 0;

        /// <summary>Whose location it is, for a location of another company.</summary>
        public string LocationOwnerText => string.Format(Telneria.Helpers.TranslationHelper.Translate("generic_location_belong_to"), dataOwnerName);

        public bool IsLocationOfLoggedUser =>
            dataOwnerGuid != null && dataOwnerGuid.Equals(Telneria.Services.Data.RestApi.network.Authenticator.Get().LoggedUser?.company?.guid);
    }

    [DataContract]
    public class Address : ICloneable
    {
        [DataMember]
        public string fullAddress { get; set; }

        public object Clone() => MemberwiseClone();
    }
}
