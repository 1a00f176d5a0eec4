// Stand-in for Xamarin.Essentials' Android Platform (the served 1.8.1 throws off a phone): it
// keeps the activity it is started with; permissions are granted at once, so no request ever
// waits for OnRequestPermissionsResult.
using Android.App;
using Android.OS;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static Activity CurrentActivity { get; private set; }

        public static void Init(Activity activity, Bundle bundle)
        {
            CurrentActivity = activity;
        }

        public static void OnRequestPermissionsResult(int requestCode, string[] permissions,
            Android.Content.PM.Permission[] grantResults)
        {
        }
    }
}
