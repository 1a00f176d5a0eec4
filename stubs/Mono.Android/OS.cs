// Stand-in for Android.OS of Mono.Android (Bundle, Build): there is no Android here; Build describes a
// phone on Android 13 (API 33).
using System.Collections.Generic;
using System.Linq;

namespace Android.OS
{
    /// <summary>Stand-in for android.os.Bundle: a string-keyed map of values.</summary>
    public sealed class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public Bundle() { }
        public Bundle(Bundle other) { foreach (var pair in other._values) _values[pair.Key] = pair.Value; }

        internal void Put(string key, object value) => _values[key] = value;
        public object Get(string key) => _values.TryGetValue(key, out var v) ? v : null;
        public bool ContainsKey(string key) => _values.ContainsKey(key);
        /// <summary>
        /// The keys come back as a copy, so removing from it leaves the bundle unchanged; Android's
        /// keySet is backed by the bundle's own map.
        /// </summary>
        public ICollection<string> KeySet() => _values.Keys.ToList();
        public int Size() => _values.Count;
        public bool IsEmpty => _values.Count == 0;
        public void Remove(string key) => _values.Remove(key);
        public void Clear() => _values.Clear();

        public void PutString(string key, string value) => Put(key, value);
        public void PutInt(string key, int value) => Put(key, value);
        public void PutLong(string key, long value) => Put(key, value);
        public void PutBoolean(string key, bool value) => Put(key, value);

        public string GetString(string key) => Get(key) as string;
        public string GetString(string key, string defaultValue) => Get(key) as string ?? defaultValue;
        public int GetInt(string key, int defaultValue = 0) => Get(key) is int i ? i : defaultValue;
        /// <summary>
        /// A stored int reads back as a long here, while Android's getLong gives the default value
        /// for an Integer.
        /// </summary>
        public long GetLong(string key, long defaultValue = 0) => Get(key) switch { long l => l, int i => i, _ => defaultValue };
        public bool GetBoolean(string key, bool defaultValue = false) => Get(key) is bool b ? b : defaultValue;

        public override string ToString() => "Bundle[{" + string.Join(", ", _values.Select(p => p.Key + "=" + p.Value)) + "}]";
    }

    public enum BuildVersionCodes
    {
        Lollipop = 21, LollipopMr1 = 22, M = 23, N = 24, NMr1 = 25, O = 26, OMr1 = 27, P = 28, Q = 29, R = 30,
        S = 31, SV2 = 32, Tiramisu = 33,
    }

    public static class Build
    {
        public static string Manufacturer => "Google";
        public static string Model => "Pixel 5";
        public static string Device => "redfin";
        public static string Brand => "google";
        public static string Product => "redfin";

        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
            public static string Release => "13";
            public static string BaseOs => "";
            public static string Codename => "REL";
        }
    }
}
