// Stand-in for Xamarin.Essentials.Map (the served 1.8.1 throws off a phone): opening the phone's
// map app is recorded, not performed, so a test can read which place the app asked to show.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum NavigationMode
    {
        None,
        Default,
        Bicycling,
        Driving,
        Transit,
        Walking
    }

    /// <summary>How the map app is asked to show a place: its label and the kind of route.</summary>
    public class MapLaunchOptions
    {
        public string Name { get; set; }

        public NavigationMode NavigationMode { get; set; } = NavigationMode.None;
    }

    /// <summary>One request to show a place in the map app.</summary>
    public class MapRequest
    {
        public MapRequest(Location location, MapLaunchOptions options)
        {
            Location = location;
            Options = options;
        }

        public Location Location { get; }

        public MapLaunchOptions Options { get; }
    }

    public static class Map
    {
        private static readonly List<MapRequest> _requests = new List<MapRequest>();

        /// <summary>Every place the app asked the map app to show, oldest first.</summary>
        public static IReadOnlyList<MapRequest> Requests
        {
            get
            {
                lock (_requests)
                {
                    return _requests.ToArray();
                }
            }
        }

        public static MapRequest LastRequest
        {
            get
            {
                lock (_requests)
                {
                    return _requests.Count == 0 ? null : _requests[_requests.Count - 1];
                }
            }
        }

        public static Task OpenAsync(Location location) => OpenAsync(location, new MapLaunchOptions());

        public static Task OpenAsync(Location location, MapLaunchOptions options)
        {
            if (location == null)
                throw new ArgumentNullException(nameof(location));

            lock (_requests)
            {
                _requests.Add(new MapRequest(new Location(location), options ?? new MapLaunchOptions()));
            }

            return Task.CompletedTask;
        }

        public static Task OpenAsync(double latitude, double longitude) =>
            OpenAsync(new Location(latitude, longitude), new MapLaunchOptions());

        public static Task OpenAsync(double latitude, double longitude, MapLaunchOptions options) =>
            OpenAsync(new Location(latitude, longitude), options);

        /// <summary>Forgets the requests recorded so far.</summary>
        public static void Clear()
        {
            lock (_requests)
            {
                _requests.Clear();
            }
        }
    }
}
