// Stand-in for Xamarin.Forms.GoogleMaps (not served here): positions, distances, regions and
// camera moves, as values.
using System;

namespace Xamarin.Forms.GoogleMaps
{
    public struct Position : IEquatable<Position>
    {
        public Position(double latitude, double longitude)
        {
            Latitude = Math.Min(Math.Max(latitude, -90.0), 90.0);
            // Longitude is clamped here, whereas Xamarin.Forms.GoogleMaps wraps it around the
            // globe, so 190 gives 180 in this stub instead of -170.
            Longitude = Math.Min(Math.Max(longitude, -180.0), 180.0);
        }

        public double Latitude { get; }
        public double Longitude { get; }

        public bool Equals(Position other) => Latitude.Equals(other.Latitude) && Longitude.Equals(other.Longitude);
        public override bool Equals(object obj) => obj is Position other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(Latitude, Longitude);
        public static bool operator ==(Position left, Position right) => left.Equals(right);
        public static bool operator !=(Position left, Position right) => !left.Equals(right);
        public override string ToString() => $"{Latitude}, {Longitude}";
    }

    public struct Distance
    {
        private const double MetersPerMile = 1609.344;

        public Distance(double meters)
        {
            Meters = meters;
        }

        public double Meters { get; }
        public double Kilometers => Meters / 1000.0;
        public double Miles => Meters / MetersPerMile;

        public static Distance FromMiles(double miles) => new Distance(miles * MetersPerMile);
    }

    public sealed class MapSpan
    {
        private const double EarthRadiusKm = 6371.0;

        private MapSpan(Position center, Distance radius)
        {
            Center = center;
            Radius = radius;
            // These spans are not capped, while Xamarin.Forms.GoogleMaps limits them to 90 and 180
            // degrees; near a pole the longitude span here becomes 360.
            LatitudeDegrees = radius.Kilometers / EarthRadiusKm * 180.0 / Math.PI * 2;
            var latitudeCircleKm = Math.Cos(center.Latitude * Math.PI / 180.0) * EarthRadiusKm;
            LongitudeDegrees = latitudeCircleKm > 0 ? radius.Kilometers / latitudeCircleKm * 180.0 / Math.PI * 2 : 360;
        }

        public Position Center { get; }
        public Distance Radius { get; }
        public double LatitudeDegrees { get; }
        public double LongitudeDegrees { get; }

        public static MapSpan FromCenterAndRadius(Position center, Distance radius) => new MapSpan(center, radius);
    }

    public sealed class CameraPosition
    {
        public CameraPosition(Position target, double zoom)
        {
            Target = target;
            Zoom = zoom;
        }

        public Position Target { get; }
        public double Zoom { get; }
    }

    public sealed class CameraUpdate
    {
        internal CameraUpdate(CameraPosition position)
        {
            CameraPosition = position;
        }

        public CameraPosition CameraPosition { get; }
    }

    public static class CameraUpdateFactory
    {
        public static CameraUpdate NewPositionZoom(Position position, double zoomLv) =>
            new CameraUpdate(new CameraPosition(position, zoomLv));
    }
}
