/*
 * Tracks the device position and provides map and distance helpers. GetPositionAsync checks or
 * requests location permission, stores the fix in MyPosition, and publishes it, or the error,
 * through the shared CurrentLocation observable, so callers subscribe rather than await a result.
 * GMapsUrl holds static map templates and reads its keys from EnvironmentManager on first use. The
 * other methods convert kilometres to degrees and measure great-circle distance.
 */
using System;
using System.Threading.Tasks;
using Telneria.Helpers.Observables;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace Telneria.Helpers
{
    public class GeolocationHelper
    {
        public static class GMapsUrl
        {
            /// <summary>
            /// Must stay declared above the templates, because static fields initialise in text
            /// order and a template placed first would concatenate a null base.
            /// </summary>
            private static readonly string STATIC_MAP_BASE_URL = "https://maps.google.com/maps/api/staticmap";

            public static string GOOGLE_STATIC_MAPS_KEY = EnvironmentManager.EnvSettings.GOOGLE_KEY;
            public static string GOOGLE_MAPS_KEY_IOS = EnvironmentManager.EnvSettings.GOOGLE_MAPS_KEY_IOS;

            /// <summary>
            /// Placeholders are {0},{1} for the map centre, {2},{3} for the marker and {4} for the
            /// key. The big variant differs only in zoom and size.
            /// </summary>
            public static readonly string SQUARE_WITH_MARKER = STATIC_MAP_BASE_URL +
                                                               "?center={0},{1}&zoom=13&size=200x200&maptype=terrain&markers=color:0xB6000F|{2},{3}&key={4}";

            public static readonly string SQUARE_WITH_MARKER_BIG = STATIC_MAP_BASE_URL +
                                                                   "?center={0},{1}&zoom=17&size=400x400&maptype=terrain&markers=color:0xB6000F|{2},{3}&key={4}";

            /// <summary>
            /// Draws a line from {0},{1} to {2},{3}, with the question-mark pin at the start and
            /// the base pin at the end, and {4} as the key.
            /// </summary>
            public static readonly string PATH_WITH_MARKERS = STATIC_MAP_BASE_URL +
                                                              "?size=400x400&path=color:0xB6000F|weight:5|{0},{1}|{2},{3}" +
                                                              "&markers=icon:" + Services.Data.RestApi.network.UriGenerator.RemoteResUrls.PIN_WITH_QUESTION_MARK + 
                                                              "|{0},{1}" +
                                                              "&markers=icon:" + Services.Data.RestApi.network.UriGenerator.RemoteResUrls.PIN_BASE +
                                                              "|{2},{3}" +
                                                              "&key={4}";
        }

        public static double MaxDistanceBetweenLocations => AppSettingsHelper.GetDistanceValueFromKm(0.1);

        public static Observable<Location> CurrentLocation { get; set; } = new Observable<Location>();

        public static Location MyPosition { get; set; }
        
        public static bool LocationingDenied { get; set; } 

        /// <summary>
        /// Treats exactly 0,0 as the placeholder written when iOS permission is denied. MyPosition
        /// must already be set, as GetPositionAsync does.
        /// </summary>
        public static bool IsMyPositionReal()
        {
            return MyPosition.Latitude != 0.0 || MyPosition.Longitude != 0.0;
        }

        /**
         * Unfortunately it's not possible get the user current location with separated methods. You must use the following syntax
         * on Xamarin.Essentials plugin
         */
        public static async void GetPositionAsync()
        {
            // On iOS, permission is only checked and never requested, and a denial of both levels
            // still publishes the 0,0 placeholder. Elsewhere, a missing grant triggers a request,
            // and a refusal throws into the catch, so subscribers get Error while
            // LocationingDenied keeps its old value.
            try
            {
                var statusInUse = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
                if (Device.RuntimePlatform == Device.iOS)
                {
                    var statusAlways = await Permissions.CheckStatusAsync<Permissions.LocationAlways>();
                    if (statusInUse == PermissionStatus.Denied && statusAlways == PermissionStatus.Denied)
                    {
                        MyPosition = new Location();
                        MyPosition.Latitude = 0.0;
                        MyPosition.Longitude = 0.0;
                        LocationingDenied = true;
                    }
                    else
                    {
                        MyPosition = await Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.Medium));
                        LocationingDenied = false;
                    }
                }
                else
                {
                    if (statusInUse != PermissionStatus.Granted)
                    {
                        statusInUse = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
                    }

                    if (statusInUse == PermissionStatus.Granted)
                    {
                        MyPosition = await Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.Medium));
                        LocationingDenied = false;
                    }
                    else
                    {
                        throw new Exception("Geolocation permission denied");
                    }
                }


                CurrentLocation.Track(MyPosition);
            }
            catch (Exception ex)
            {
                CurrentLocation.Error(ex);
            }
        }

        public static async Task LaunchMap(double lat, double lon)
        {
            var location = new Location(lat, lon);
            var options = new MapLaunchOptions();
            await Xamarin.Essentials.Map.OpenAsync(location, options);
        }

        /// <summary>
        /// R is the Earth radius in miles or kilometres. For two points one degree of latitude
        /// apart on the same meridian, lat is 0.01745 rad, h1 is about 7.6e-5 and h2 about 0.01745,
        /// which gives about 111.2 km.
        /// </summary>
        public static double HaversineDistance(Location pos1, Location pos2, Boolean isMiles)
        {
            double R = (isMiles) ? 3960 : 6371;
            double lat = (pos2.Latitude - pos1.Latitude).ToRadians();
            double lng = (pos2.Longitude - pos1.Longitude).ToRadians();
            double h1 = Math.Sin(lat / 2) * Math.Sin(lat / 2) +
                        Math.Cos(GeographyUtils.ToRadians(pos1.Latitude)) *
                        Math.Cos(GeographyUtils.ToRadians(pos2.Latitude)) *
                        Math.Sin(lng / 2) * Math.Sin(lng / 2);
            // Math.Min caps rounding error above 1, which would otherwise make Asin return NaN.
            double h2 = 2 * Math.Asin(Math.Min(1, Math.Sqrt(h1)));
            return R * h2;
        }

        /// <summary>
        /// One degree of longitude spans 111.32 km times cos(latitude). At latitude 60, cos is 0.5,
        /// so 1 km adds 1/55.66, about 0.018 degrees. Toward the poles the divisor nears zero and
        /// the step grows without bound.
        /// </summary>
        public static double LongitudePlusKm(double longitude, double km, double latitude)
        {
            var multiplier = latitude * 2.0 * Math.PI / 360;
            return km / (111.32 * Math.Cos(multiplier)) + longitude;
        }

        /// <summary>
        /// Uses a fixed 110.574 km per degree, so 1 km adds about 0.00904 degrees. Negative km
        /// moves south, and the result is not clamped at 90.
        /// </summary>
        public static double LatitudePlusKm(double latitude, double km)
        {
            return latitude + km / 110.574;

        }
    }
}
