/*
 * Gives shared code, through the DependencyService registration below, the absolute path of this
 * app's own external files directory.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Telneria.Droid;
using Telneria.Helpers;
using static Android.Provider.MediaStore;
using Application = Android.App.Application;
using Java.IO;

[assembly: Xamarin.Forms.Dependency(typeof(DependencyImplementation))]


namespace Telneria.Droid
{
    public class DependencyImplementation : IDpendencyService
    {
        public string GetExternalStorage()
        {
            // Uses the application context, so no activity needs to be running.
            string filePath = Android.App.Application.Context.GetExternalFilesDir("").AbsolutePath;


            return filePath;
        }

       
    }
}
