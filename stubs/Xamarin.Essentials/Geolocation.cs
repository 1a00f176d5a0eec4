// Stand-in for Xamarin.Essentials' Location, Geolocation and Permissions (the served 1.8.1 throws
// off a phone): the phone's position comes from the ESSENTIALS_POSITION setting ("lat,lon"),
// Milan's centre when unset, and every permission is granted.
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class Location
    {
        public Location()
        {
        }

        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
            Timestamp = DateTimeOffset.UtcNow;
        }

        public Location(Location point) : this(point.Latitude, point.Longitude)
        {
            Accuracy = point.Accuracy;
            Timestamp = point.Timestamp;
        }

        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double? Accuracy { get; set; }
        public DateTimeOffset Timestamp { get; set; }

        public override string ToString() =>
            FormattableString.Invariant($"Latitude: {Latitude}, Longitude: {Longitude}");
    }

    public enum GeolocationAccuracy
    {
        Default,
        Lowest,
        Low,
        Medium,
        High,
        Best
    }

    public class GeolocationRequest
    {
        public GeolocationRequest(GeolocationAccuracy accuracy)
        {
            DesiredAccuracy = accuracy;
        }

        public GeolocationAccuracy DesiredAccuracy { get; set; }
    }

    public static class Geolocation
    {
        private const string DEFAULT_POSITION = "45.4642,9.1900";

        /// <summary>
        /// Unlike Xamarin.Essentials, which asks the device's location provider and reports its
        /// measured accuracy, this stub sets Accuracy to 5 metres for a Best request and 20 for any
        /// other.
        /// </summary>
        public static Task<Location> GetLocationAsync(GeolocationRequest request)
        {
            var setting = Environment.GetEnvironmentVariable("ESSENTIALS_POSITION");
            var parts = (string.IsNullOrEmpty(setting) ? DEFAULT_POSITION : setting).Split(',');
            return Task.FromResult(new Location(
                double.Parse(parts[0], CultureInfo.InvariantCulture),
                double.Parse(parts[1], CultureInfo.InvariantCulture))
            {
                Accuracy = request.DesiredAccuracy == GeolocationAccuracy.Best ? 5 : 20
            });
        }
    }

    public enum PermissionStatus
    {
        Unknown,
        Denied,
        Disabled,
        Granted,
        Restricted
    }

    public static class Permissions
    {
        public abstract class BasePermission
        {
        }

        public class LocationWhenInUse : BasePermission
        {
        }

        public class LocationAlways : BasePermission
        {
        }

        /// <summary>
        /// Both calls give Granted at once in this stub, while Xamarin.Essentials checks the real
        /// permission state and RequestAsync may prompt the user.
        /// </summary>
        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new()
            => Task.FromResult(PermissionStatus.Granted);

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new()
            => Task.FromResult(PermissionStatus.Granted);
    }
}
