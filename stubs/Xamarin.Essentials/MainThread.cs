// Stand-in for Xamarin.Essentials.MainThread (the served 1.8.1 throws off a phone): work goes to
// Xamarin.Forms' main thread once the platform has started it (Forms.Init), and runs on the
// caller's thread before that.
using System;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Xamarin.Essentials
{
    public static class MainThread
    {
        private static readonly FieldInfo PlatformServicesField =
            typeof(Device).GetField("s_platformServices", BindingFlags.NonPublic | BindingFlags.Static);

        /// <summary>Device.PlatformServices throws until Forms.Init has set it.</summary>
        private static bool PlatformStarted => PlatformServicesField?.GetValue(null) != null;

        public static bool IsMainThread => !PlatformStarted || !Device.IsInvokeRequired;

        public static void BeginInvokeOnMainThread(Action action)
        {
            if (IsMainThread)
                action();
            else
                Device.BeginInvokeOnMainThread(action);
        }

        public static Task InvokeOnMainThreadAsync(Func<Task> funcTask)
        {
            if (IsMainThread)
                return funcTask();

            var completion = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    await funcTask();
                    completion.SetResult(true);
                }
                catch (Exception e)
                {
                    completion.SetException(e);
                }
            });
            return completion.Task;
        }
    }
}
