/*
 * Shared helpers: a reflection-based ToString used by the data models, connection checks that
 * throw DeviceConnectionException, wrappers that trace and swallow exceptions, int-to-enum
 * conversion that either throws or falls back, and lookups that throw an exception the caller
 * builds when nothing is found.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Bluetooth.exception;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.Exceptions;

namespace Bluetooth.utils
{
    public static class ObjectUtils
    {
        /// <summary>
        /// "Type{Name: value, ...}" over the public properties, less the excluded ones; with
        /// showNulls false, null properties are left out.
        /// </summary>
        public static string ToString(object obj, bool showNulls, params string[] excluded)
        {
            // Indexers are skipped because GetValue without index arguments would throw for them.
            // Each remaining property is read once, so a getter that throws makes the whole call
            // throw.
            var fields = obj.GetType()
                .GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetIndexParameters().Length == 0 && !excluded.Contains(p.Name))
                .Select(p => (p.Name, Value: p.GetValue(obj)))
                .Where(p => showNulls || p.Value != null)
                .Select(p => $"{p.Name}: {Format(p.Value)}");
            return obj.GetType().Name + "{" + string.Join(", ", fields) + "}";
        }

        /// <summary>
        /// Order matters. byte[] and string are matched before IEnumerable, so they print as hex
        /// and as text instead of element lists. Lists recurse, so an int[] {1, 2} gives "[1, 2]".
        /// </summary>
        private static string Format(object value) => value switch
        {
            null => "null",
            string s => s,
            byte[] bytes => bytes.ToHex(),
            IEnumerable list => "[" + string.Join(", ", list.Cast<object>().Select(Format)) + "]",
            _ => value.ToString()
        };

        public static void Assert(bool condition, string message)
        {
            if (!condition)
            {
                throw new ArgumentException(message);
            }
        }

        public static void AssertConnection(this BleDevice device)
        {
            // Checks the wrapper's own _isConnected flag, while the IDevice overload below checks
            // the platform's DeviceState instead.
            if (!device._isConnected)
            {
                throw new DeviceConnectionException(device.Id, device.Name, "Device not connected");
            }
        }

        public static void AssertConnection(this IDevice device)
        {
            if (device.State != DeviceState.Connected)
            {
                throw new DeviceConnectionException(device.Id, device.Name, "Device not connected");
            }
        }

        public static void SuppressException(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                // Only the message is traced and the stack is dropped. OperationCanceledException
                // is swallowed like any other exception.
                Trace.Message("Suppressed: " + e.Message);
            }
        }

        public static async Task SuppressException(Func<Task> action)
        {
            try
            {
                await action();
            }
            catch (Exception e)
            {
                Trace.Message("Suppressed: " + e.Message);
            }
        }

        /// <summary>Throws ArgumentOutOfRangeException for a value the enum does not define.</summary>
        public static T ToEnum<T>(this int value) where T : struct, Enum
        {
            // Enum.ToObject does not check the value, so 3 for Cell.CellType yields an unnamed
            // value, which IsDefined then rejects.
            var result = (T)Enum.ToObject(typeof(T), value);
            if (!Enum.IsDefined(result))
            {
                throw new ArgumentOutOfRangeException(nameof(value), value, $"Not a {typeof(T).Name}");
            }
            return result;
        }

        public static T ToEnum<T>(this int value, T fallback) where T : struct, Enum
        {
            var result = (T)Enum.ToObject(typeof(T), value);
            return Enum.IsDefined(result) ? result : fallback;
        }

        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
            {
                action(item);
            }
        }

        /// <summary>The value of the key, or the exception made by onMissing when it is absent.</summary>
        public static V Get<K, V>(this IDictionary<K, V> source, K key, Func<Exception> onMissing)
        {
            if (source.TryGetValue(key, out var value))
            {
                return value;
            }
            // onMissing is called only when the key is absent, so no exception is built on a hit.
            throw onMissing();
        }

        public static T First<T>(this IEnumerable<T> source, Func<Exception> onEmpty)
        {
            // Returns the first element even when it is null, and throws only for an empty
            // sequence.
            foreach (var item in source)
            {
                return item;
            }
            throw onEmpty();
        }
    }
}
