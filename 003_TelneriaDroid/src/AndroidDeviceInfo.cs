/*
 * Builds a user-agent string from Android Build fields for shared code, which gets this class as
 * its IDeviceInfo through the Xamarin.Forms DependencyService registration below.
 */
using Android;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Telneria.Droid;
using Telneria.Interfaces;


[assembly: Xamarin.Forms.Dependency(typeof(AndroidDeviceInfo))]

namespace Telneria.Droid
{
    public class AndroidDeviceInfo : IDeviceInfo
    {
        public string getUserAgent()
        {
            return string.Format("AndroidDevice {0} {1}  {2}; AndroidArch {3}; AndroidSdk {4}({5})", Build.Manufacturer, Build.Model, Build.Device, Build.VERSION.BaseOs, Build.VERSION.Release, Build.VERSION.SdkInt);
        }
    }
}
