using System.Net.Http;
using System.Runtime.Serialization;
using System.Text;
using Newtonsoft.Json;

namespace Telneria.Models.Api
{
    /// <summary>What is known of a media file besides its bytes: where it was taken.</summary>
    [DataContract]
    public class MetaData
    {
        public MetaData(GeoPosition geoPosition)
        {
            this.geoPosition = geoPosition;
        }

        [DataMember]
        public GeoPosition geoPosition { get; set; }

        public static HttpContent ToHttpContent(MetaData metaData) =>
            new StringContent(JsonConvert.SerializeObject(metaData), Encoding.UTF8, "application/json");

        /// <summary>Where the photo was taken.</summary>
        [DataContract]
        public class GeoPosition : Api.GeoPosition
        {
            public GeoPosition(double latitude, double longitude, double? accuracy) : base(latitude, longitude, accuracy)
            {
            }
        }
    }
}
