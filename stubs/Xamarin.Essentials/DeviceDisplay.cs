// Stand-in for Xamarin.Essentials' DeviceDisplay (the served 1.8.1 throws off a phone): the screen
// is in the orientation the app's activity asked for, portrait unless it asked for landscape.
using Android.Content.PM;

namespace Xamarin.Essentials
{
    public enum DisplayOrientation
    {
        Unknown,
        Portrait,
        Landscape
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(DisplayOrientation orientation)
        {
            Orientation = orientation;
        }

        public DisplayOrientation Orientation { get; }
    }

    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo
        {
            get
            {
                var requested = Platform.CurrentActivity?.RequestedOrientation;
                var landscape = requested == ScreenOrientation.Landscape || requested == ScreenOrientation.SensorLandscape ||
                                requested == ScreenOrientation.ReverseLandscape;
                return new DisplayInfo(landscape ? DisplayOrientation.Landscape : DisplayOrientation.Portrait);
            }
        }
    }
}
