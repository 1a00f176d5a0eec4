using System.Runtime.Serialization;

namespace Telneria.Models.Api.LocationsModels
{
    /// <summary>
    /// A new location as the association's location step sends it: name, type and place, with the
    /// optional code, e-mail and phone. The back-end places the address when no position is given.
    /// </summary>
    [DataContract]
    public class LocationCreation
    {
        [DataMember]
        public string name { get; set; }

        [DataMember]
        public string code { get; set; }

        [DataMember]
        public string typeGuid { get; set; }

        [DataMember]
        public string address { get; set; }

        [DataMember]
        public double? lat { get; set; }

        [DataMember]
        public double? lon { get; set; }

        [DataMember]
        public string email { get; set; }

        [DataMember]
        public string number { get; set; }
    }
}
