/*
 * Locks the screen orientation by setting RequestedOrientation on the current activity taken from
 * Forms.Context, and does nothing while that context is null.
 */
using Android.App;
using Android.Content.PM;
using Telneria.Services.Orientation;
using Xamarin.Forms;

namespace Telneria.Droid
{
    public class AndroidOrientationService : IOrientationService
    {
        public AndroidOrientationService()
        {
        }

        public void SetLandscape()
        {

            // The cast requires Forms.Context to be an Activity.
            if (Forms.Context != null)
                ((Activity)Forms.Context).RequestedOrientation = ScreenOrientation.Landscape;
        }

        public void SetPortrait()
        {
            if (Forms.Context != null)
                ((Activity)Forms.Context).RequestedOrientation = ScreenOrientation.Portrait;
        }
    }
}
