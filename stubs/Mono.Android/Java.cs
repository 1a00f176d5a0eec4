// Stand-in for the Java.* part of Mono.Android (java.lang, java.io, java.util): there is no Android/JVM
// here, so these are plain .NET types with the members the app calls.
using System;
using Android.Runtime;

namespace Java.Lang
{
    /// <summary>Base of every bound Java type; the JNI handle is only kept, never used.</summary>
    public class Object : IDisposable
    {
        public Object() { }
        public Object(IntPtr handle, JniHandleOwnership transfer) { Handle = handle; }
        public IntPtr Handle { get; }
        public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
        protected virtual void Dispose(bool disposing) { }
    }

    public class Throwable : System.Exception
    {
        public Throwable() { }
        public Throwable(string message) : base(message) { }
        public Throwable(string message, System.Exception inner) : base(message, inner) { }
    }

    public class Exception : Throwable
    {
        public Exception() { }
        public Exception(string message) : base(message) { }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException() { }
        public RuntimeException(string message) : base(message) { }
    }

    public class IllegalArgumentException : RuntimeException
    {
        public IllegalArgumentException() { }
        public IllegalArgumentException(string message) : base(message) { }
    }
}

namespace Java.IO
{
    /// <summary>Stand-in for java.io.File: a path on this machine.</summary>
    public class File : Java.Lang.Object
    {
        public File(string path) { Path = path; }
        public File(File parent, string child) { Path = System.IO.Path.Combine(parent.AbsolutePath, child); }
        public string Path { get; }
        public string AbsolutePath => System.IO.Path.GetFullPath(Path);
        public string Name => System.IO.Path.GetFileName(Path);
        public bool Exists() => System.IO.File.Exists(Path) || System.IO.Directory.Exists(Path);
        public bool IsDirectory => System.IO.Directory.Exists(Path);
        public bool Mkdirs() { System.IO.Directory.CreateDirectory(Path); return true; }
        public override string ToString() => Path;
    }
}

namespace Java.Util
{
    /// <summary>Stand-in for java.util.UUID.</summary>
    public sealed class UUID : Java.Lang.Object
    {
        readonly Guid _value;
        UUID(Guid value) { _value = value; }

        /// <summary>Parses the dashed form (8-4-4-4-12 hex); anything else throws IllegalArgumentException, as Java does.</summary>
        public static UUID FromString(string name)
        {
            if (name == null) throw new Java.Lang.IllegalArgumentException("null");
            var parts = name.Split('-');
            if (parts.Length != 5 || !Guid.TryParseExact(name, "D", out var guid))
                throw new Java.Lang.IllegalArgumentException("Invalid UUID string: " + name);
            return new UUID(guid);
        }

        public static UUID RandomUUID() => new UUID(Guid.NewGuid());
        public override string ToString() => _value.ToString("D");
        public override bool Equals(object obj) => obj is UUID other && other._value == _value;
        public override int GetHashCode() => _value.GetHashCode();
    }
}
