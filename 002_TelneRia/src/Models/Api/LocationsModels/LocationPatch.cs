using System.Runtime.Serialization;

namespace Telneria.Models.Api.LocationsModels
{
    /// <summary>
    /// The changes to a location's contacts and place; only the fields set are sent. An address
    /// the back-end cannot place gives the error "geolocalization_failed".
    /// </summary>
    [DataContract]
    public class LocationPatch
    {
        [DataMember]
        public string address { get; set; }

        [DataMember]
        public string email { get; set; }

        /// <summary>Phone number with its country prefix.</summary>
        [DataMember]
        public string number { get; set; }

        [DataMember]
        public double? lat { get; set; }

        [DataMember]
        public double? lon { get; set; }

        public bool IsEmpty() => address == null && email == null && number == null && lat == null && lon == null;
    }
}
