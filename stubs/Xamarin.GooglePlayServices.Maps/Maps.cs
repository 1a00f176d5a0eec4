// Stand-in for the Xamarin.GooglePlayServices.Maps package (com.google.android.gms.maps), which no
// registry here serves and which needs Android: the descriptor factory the app's pin icons go through.
using Android.Content;
using Android.Graphics;

namespace Android.Gms.Maps
{
    public static class MapsInitializer
    {
        public static bool Initialized { get; private set; }
        public static int Initialize(Context context) { Initialized = true; return 0; }
    }
}

namespace Android.Gms.Maps.Model
{
    /// <summary>A pin icon; keeps the bitmap it was made from.</summary>
    public sealed class BitmapDescriptor : Java.Lang.Object
    {
        internal BitmapDescriptor(Bitmap bitmap) { Bitmap = bitmap; }
        public Bitmap Bitmap { get; }
    }

    public static class BitmapDescriptorFactory
    {
        public static BitmapDescriptor FromBitmap(Bitmap image)
            => new BitmapDescriptor(image ?? throw new Java.Lang.IllegalArgumentException("image must not be null"));

        public static BitmapDescriptor DefaultMarker() => new BitmapDescriptor(null);
    }
}
