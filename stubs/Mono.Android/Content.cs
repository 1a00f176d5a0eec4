// Stand-in for Android.Content, Android.Content.PM and Android.Content.Res of Mono.Android: there is no
// Android here. A Context's folders are real folders under AndroidHost.DataDirectory; an Intent really holds
// its extras; Resources answers the few lookups the app makes with a phone's values.
using System;
using System.Collections.Generic;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Util;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        protected Context() { }
        protected Context(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }

        public virtual Res.Resources Resources => Res.Resources.System;
        public virtual Context ApplicationContext => Android.App.Application.Context;
        public virtual string PackageName => "com.telneria.app";
        public virtual Java.IO.File FilesDir => new Java.IO.File(Android.App.AndroidHost.Folder("files"));
        public virtual Java.IO.File CacheDir => new Java.IO.File(Android.App.AndroidHost.Folder("cache"));

        /// <summary>The app-specific external folder; type (e.g. "Pictures") names a sub-folder, "" or null the root.</summary>
        public virtual Java.IO.File GetExternalFilesDir(string type)
        {
            var path = Android.App.AndroidHost.Folder("external");
            if (!string.IsNullOrEmpty(type)) { path = System.IO.Path.Combine(path, type); System.IO.Directory.CreateDirectory(path); }
            return new Java.IO.File(path);
        }

        public Drawable GetDrawable(int id) => Resources.GetDrawable(id);
    }

    public class ContextWrapper : Context
    {
        public ContextWrapper() { }
        public ContextWrapper(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }
    }

    [Flags]
    public enum ActivityFlags
    {
        NewTask = 0x10000000,
        SingleTop = 0x20000000,
        ClearTop = 0x04000000,
    }

    /// <summary>Stand-in for android.content.Intent: action, target component and extras.</summary>
    public class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";

        public Intent() { }
        public Intent(string action) { Action = action; }
        /// <summary>
        /// The context argument is ignored here and only the class is kept as the target. Android
        /// builds a ComponentName from the context's package and the class.
        /// </summary>
        public Intent(Context packageContext, Type type) { Component = type; }
        public Intent(Intent other)
        {
            Action = other.Action; Component = other.Component; Flags = other.Flags;
            if (other.Extras != null) Extras = new Bundle(other.Extras);
        }

        public string Action { get; set; }
        /// <summary>The activity or service class the intent targets (Android: a ComponentName).</summary>
        public Type Component { get; set; }
        public ActivityFlags Flags { get; set; }
        public Bundle Extras { get; private set; }

        public Intent SetAction(string action) { Action = action; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }

        Intent Put(string name, object value) { (Extras ??= new Bundle()).Put(name, value); return this; }
        public Intent PutExtra(string name, string value) => Put(name, value);
        public Intent PutExtra(string name, int value) => Put(name, value);
        public Intent PutExtra(string name, long value) => Put(name, value);
        public Intent PutExtra(string name, bool value) => Put(name, value);
        public Intent PutExtras(Bundle extras) { foreach (var key in extras.KeySet()) Put(key, extras.Get(key)); return this; }

        public bool HasExtra(string name) => Extras?.ContainsKey(name) == true;
        public string GetStringExtra(string name) => Extras?.GetString(name);
        public int GetIntExtra(string name, int defaultValue) => Extras?.ContainsKey(name) == true ? Extras.GetInt(name) : defaultValue;
        public long GetLongExtra(string name, long defaultValue) => Extras?.ContainsKey(name) == true ? Extras.GetLong(name) : defaultValue;
        public bool GetBooleanExtra(string name, bool defaultValue) => Extras?.ContainsKey(name) == true ? Extras.GetBoolean(name) : defaultValue;

        public override string ToString() => $"Intent {{ act={Action} cmp={Component?.FullName} extras={Extras} }}";
    }
}

namespace Android.Content.PM
{
    public enum Permission { Denied = -1, Granted = 0 }

    public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }

    [Flags]
    public enum ConfigChanges
    {
        Mcc = 0x1, Mnc = 0x2, Locale = 0x4, Touchscreen = 0x8, Keyboard = 0x10, KeyboardHidden = 0x20,
        Navigation = 0x40, Orientation = 0x80, ScreenLayout = 0x100, UiMode = 0x200, ScreenSize = 0x400,
        SmallestScreenSize = 0x800, Density = 0x1000, LayoutDirection = 0x2000, FontScale = 0x40000000,
    }

    public enum ScreenOrientation
    {
        Unspecified = -1, Landscape = 0, Portrait = 1, User = 2, Behind = 3, Sensor = 4, Nosensor = 5,
        SensorLandscape = 6, SensorPortrait = 7, ReverseLandscape = 8, ReversePortrait = 9, FullSensor = 10,
    }
}

namespace Android.Content.Res
{
    /// <summary>Stand-in for android.content.res.Resources: a 1080x1920 phone at density 3.</summary>
    public class Resources : Java.Lang.Object
    {
        public static Resources System { get; } = new Resources();

        public const int StatusBarHeightId = 0x01050000 + 0x9d;
        public const int NavigationBarHeightId = 0x01050000 + 0x9e;

        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();

        /// <summary>Every id yields a drawable that remembers it (the app's drawables are not here to load).</summary>
        public Drawable GetDrawable(int id) => new ResourceDrawable(id);

        /// <summary>
        /// Only the status bar and navigation bar heights under the "dimen" type and "android"
        /// package are known here. Any other lookup gives 0, which Android returns only for names
        /// it cannot find.
        /// </summary>
        public int GetIdentifier(string name, string defType, string defPackage)
        {
            if (defType == "dimen" && defPackage == "android")
            {
                if (name == "status_bar_height") return StatusBarHeightId;
                if (name == "navigation_bar_height") return NavigationBarHeightId;
            }
            return 0;
        }

        /// <summary>
        /// These heights are fixed at 24 and 48 density units. At the default density 3 they come
        /// to 72 and 144 pixels. Android reads them from the device's own resources.
        /// </summary>
        public float GetDimension(int id) => id switch
        {
            StatusBarHeightId => 24 * DisplayMetrics.Density,
            NavigationBarHeightId => 48 * DisplayMetrics.Density,
            _ => throw new NotFoundException("Resource ID #0x" + id.ToString("x")),
        };

        /// <summary>
        /// This truncates toward zero, while Android rounds to the nearest pixel. For 72 and 144
        /// the two give the same result.
        /// </summary>
        public int GetDimensionPixelSize(int id) => (int)GetDimension(id);

        public class NotFoundException : Java.Lang.RuntimeException
        {
            public NotFoundException(string message) : base(message) { }
        }
    }

    public sealed class ResourceDrawable : Drawable
    {
        public ResourceDrawable(int id) { ResourceId = id; }
        public int ResourceId { get; }
    }

    /// <summary>Stand-in for android.content.res.ColorStateList: one default colour.</summary>
    public class ColorStateList : Java.Lang.Object
    {
        ColorStateList(int color) { DefaultColor = color; }
        public int DefaultColor { get; }
        public static ColorStateList ValueOf(int color) => new ColorStateList(color);
        public static ColorStateList ValueOf(Android.Graphics.Color color) => new ColorStateList(color.ToArgb());
    }
}

namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density { get; set; } = 3f;
        public float ScaledDensity { get; set; } = 3f;
        public int DensityDpi { get; set; } = 480;
        public int WidthPixels { get; set; } = 1080;
        public int HeightPixels { get; set; } = 1920;
    }

    /// <summary>Stand-in for android.util.Log (logcat): lines go to standard error as "D/tag: message".</summary>
    public static class Log
    {
        public static int Verbose(string tag, string msg) => Write('V', tag, msg);
        public static int Debug(string tag, string msg) => Write('D', tag, msg);
        public static int Info(string tag, string msg) => Write('I', tag, msg);
        public static int Warn(string tag, string msg) => Write('W', tag, msg);
        public static int Error(string tag, string msg) => Write('E', tag, msg);

        static int Write(char level, string tag, string msg)
        {
            var line = $"{level}/{tag}: {msg}";
            global::System.Console.Error.WriteLine(line);
            return line.Length;
        }
    }
}
