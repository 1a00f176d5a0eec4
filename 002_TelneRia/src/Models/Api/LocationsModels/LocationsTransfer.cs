using System.Runtime.Serialization;

namespace Telneria.Models.Api.LocationsModels
{
    /// <summary>Hands a location over to another customer, found by the recipient (e.g. an e-mail).</summary>
    [DataContract]
    public class LocationsTransfer
    {
        public LocationsTransfer(string recipient, string recipientType, string guid)
        {
            this.recipient = recipient;
            this.recipientType = recipientType;
            this.guid = guid;
        }

        [DataMember]
        public string recipient { get; set; }

        /// <summary>"EMAIL".</summary>
        [DataMember]
        public string recipientType { get; set; }

        /// <summary>The location's guid.</summary>
        [DataMember]
        public string guid { get; set; }
    }
}
