// Stand-in for Xamarin.Forms.GoogleMaps.Android (the Android assembly of Xamarin.Forms.GoogleMaps), which
// no registry here serves and which needs Android: Init keeps the PlatformConfig, whose factory turns the
// shared BitmapDescriptors into native ones.
using Android.App;
using Android.OS;
using Xamarin.Forms.GoogleMaps.Android;

namespace Xamarin.Forms.GoogleMaps.Android.Factories
{
    public interface IBitmapDescriptorFactory
    {
        global::Android.Gms.Maps.Model.BitmapDescriptor ToNative(BitmapDescriptor descriptor);
    }
}

namespace Xamarin.Forms.GoogleMaps.Android
{
    public sealed class PlatformConfig
    {
        public Factories.IBitmapDescriptorFactory BitmapDescriptorFactory { get; set; }
    }
}

namespace Xamarin
{
    public static class FormsGoogleMaps
    {
        public static bool IsInitialized { get; private set; }
        public static Activity Context { get; private set; }
        public static PlatformConfig Config { get; private set; }

        public static void Init(Activity activity, Bundle bundle, PlatformConfig config = null)
        {
            Context = activity;
            Config = config ?? new PlatformConfig();
            IsInitialized = true;
        }

        /// <summary>What the map renderer does with a pin icon: the configured factory, if any.</summary>
        public static global::Android.Gms.Maps.Model.BitmapDescriptor ToNative(Xamarin.Forms.GoogleMaps.BitmapDescriptor descriptor)
            => Config?.BitmapDescriptorFactory?.ToNative(descriptor);
    }
}
