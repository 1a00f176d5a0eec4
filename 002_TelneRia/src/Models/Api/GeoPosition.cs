using System;
using System.Runtime.Serialization;

namespace Telneria.Models.Api
{
    /// <summary>
    /// A point on the map as the back-end sends it (a location's position, an alarm's estimated
    /// position, a photo's place).
    /// </summary>
    [DataContract]
    public class GeoPosition : ICloneable
    {
        public GeoPosition()
        {
        }

        public GeoPosition(double latitude, double longitude, double? accuracy = null)
        {
            this.latitude = latitude;
            this.longitude = longitude;
            this.accuracy = accuracy;
        }

        [DataMember]
        public double latitude { get; set; }

        [DataMember]
        public double longitude { get; set; }

        /// <summary>Metres; null when not known.</summary>
        [DataMember]
        public double? accuracy { get; set; }

        public static GeoPosition FromLocation(Xamarin.Essentials.Location location) =>
            new GeoPosition(location.Latitude, location.Longitude, location.Accuracy);

        public Xamarin.Essentials.Location ToLocation() =>
            new Xamarin.Essentials.Location(latitude, longitude) { Accuracy = accuracy };

        public object Clone() => MemberwiseClone();

        /// <summary>The same point: an edited copy equals its original until it is moved.</summary>
        public override bool Equals(object obj) =>
            obj is GeoPosition other && other.latitude == latitude && other.longitude == longitude;

        public override int GetHashCode() => latitude.GetHashCode() ^ longitude.GetHashCode();
    }
}
