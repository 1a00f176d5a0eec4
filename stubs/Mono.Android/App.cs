// Stand-in for Android.App of Mono.Android (Activity, Application, Service and the manifest attributes):
// there is no Android here. A launcher drives the life cycle through the Perform* methods (Android calls
// the On* methods itself); AndroidHost.LaunchAsync does so on the main loop.
using System;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace Android.App
{
    public class Application : ContextWrapper
    {
        static Application _current;

        public Application() { _current ??= this; }
        public Application(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { _current ??= this; }

        /// <summary>The app's context: the first Application created, else a default one.</summary>
        public static Context Context => _current ??= new Application();

        public virtual void OnCreate() { }
        public virtual void OnTerminate() { }
        public virtual void OnLowMemory() { }
    }

    public class Activity : ContextWrapper
    {
        public Activity() { }
        public Activity(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        /// <summary>The intent that started the activity; a launcher sets it before PerformCreate.</summary>
        public Intent Intent { get; set; }
        /// <summary>
        /// This is the process-wide Application.Context, which is a plain default Application if
        /// none was created, not the activity's own.
        /// </summary>
        public Application Application => (Application)Android.App.Application.Context;
        public Window Window { get; } = new Window();
        public ScreenOrientation RequestedOrientation { get; set; } = ScreenOrientation.Unspecified;
        public bool IsFinishing { get; private set; }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnNewIntent(Intent intent) { }
        public virtual void OnBackPressed() { Finish(); }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [Android.Runtime.GeneratedEnum] Permission[] grantResults) { }

        /// <summary>
        /// Unlike Android, this only marks the activity. Nothing pauses, stops or destroys it, so a
        /// launcher has to call PerformDestroy.
        /// </summary>
        public virtual void Finish() { IsFinishing = true; }
        public void SetIntent(Intent intent) { Intent = intent; }
        public void RunOnUiThread(Action action) { if (AndroidHost.IsMainThread) action(); else AndroidHost.Post(action); }

        // What Android's ActivityThread does; a launcher calls these (on the main loop).
        /// <summary>The activities created and not destroyed, newest last.</summary>
        public static System.Collections.Generic.List<Activity> Running { get; } = new System.Collections.Generic.List<Activity>();

        public void PerformCreate(Bundle savedInstanceState)
        {
            lock (Running) Running.Add(this);
            OnCreate(savedInstanceState);
        }
        public void PerformStart() => OnStart();
        public void PerformResume() => OnResume();
        public void PerformPause() => OnPause();
        public void PerformStop() => OnStop();
        public void PerformDestroy()
        {
            lock (Running) Running.Remove(this);
            OnDestroy();
        }
        public void PerformNewIntent(Intent intent) => OnNewIntent(intent);
        public void PerformBackPressed() => OnBackPressed();
    }

    public abstract class Service : ContextWrapper
    {
        protected Service() { }
        protected Service(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public virtual void OnCreate() { }
        public virtual void OnDestroy() { }
    }

    /// <summary>Named by `using static Android.App.ActionBar`; nothing of it is called.</summary>
    public abstract class ActionBar : Java.Lang.Object { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public string Name { get; set; }
        public bool MainLauncher { get; set; }
        public bool Exported { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly, AllowMultiple = false)]
    public sealed class ApplicationAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public string Name { get; set; }
        public bool Debuggable { get; set; }
        public bool AllowBackup { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class ServiceAttribute : Attribute
    {
        public string Name { get; set; }
        public bool Exported { get; set; }
        public bool Enabled { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataScheme { get; set; }
        public string DataHost { get; set; }
        public int Priority { get; set; }
    }
}

namespace Android.Provider
{
    /// <summary>Named by `using static Android.Provider.MediaStore`; nothing of it is called.</summary>
    public sealed class MediaStore : Java.Lang.Object
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
        public const string ExtraOutput = "output";
    }
}
