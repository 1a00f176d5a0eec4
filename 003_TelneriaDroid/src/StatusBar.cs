/*
 * Reports the status bar height in pixels to shared code through the DependencyService.
 */
using Android.App;

using Telneria.Droid;
using Telneria.Interfaces;
using static Android.App.ActionBar;

[assembly: Xamarin.Forms.Dependency(typeof(StatusBar))]

namespace Telneria.Droid
{
    public class StatusBar : IStatusBar
    {
        /// <summary>
        /// Must be set before GetHeight is called.
        /// </summary>
        public static Activity Activity { get; set; }

        public int GetHeight()
        {
            var result = -1f;
            var statusBarHeight = Activity.Resources.GetIdentifier("status_bar_height", "dimen", "android");
            // A zero identifier means there is no such dimension, so -1 is returned; otherwise the
            // float pixel value is truncated, e.g. 72.5 gives 72.
            if (statusBarHeight > 0)
                result = Activity.Resources.GetDimension(statusBarHeight);
            return (int)result;
        }
    }
}
