// Stand-in for Xamarin.Forms.Forms of Xamarin.Forms.Platform.Android (the Android assembly of Xamarin.Forms
// needs the Android workload, which is not here). Init installs a headless Android platform: the platform
// services on AndroidHost's main loop, a phone idiom and screen, system styles, Application.Properties in a
// file, and the Screen that answers alerts.
using System;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        static readonly object Gate = new object();

        public static bool IsInitialized { get; private set; }

        /// <summary>The activity (or context) last given to Init.</summary>
        [Obsolete("Context is obsolete as of version 2.5. Please use a local context instead.")]
        public static Context Context { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            lock (Gate)
            {
#pragma warning disable CS0618
                Context = activity;
#pragma warning restore CS0618
                if (IsInitialized) return;

                Screen.InstallConsoleTee();
                Device.PlatformServices = new AndroidPlatformServices();
                Device.Info = new AndroidDeviceInfo();
                Device.SetIdiom(TargetIdiom.Phone);
                Device.SetFlowDirection(FlowDirection.LeftToRight);
                ExpressionSearch.Default = new AndroidExpressionSearch();
                Log.Listeners.Add(new DelegateLogListener((category, message) => Console.Error.WriteLine($"[forms] {category}: {message}")));

                DependencyService.Register<ISystemResourcesProvider, AndroidSystemResourcesProvider>();
                DependencyService.Register<IDeserializer, AndroidDeserializer>();
                Registrar.RegisterAll(new[]
                {
                    typeof(ExportRendererAttribute), typeof(ExportCellAttribute),
                    typeof(ExportImageSourceHandlerAttribute), typeof(ExportFontAttribute),
                });
                Screen.SubscribeDialogs();
                // As ReactiveUI's Android platform does: its main-thread scheduler is the UI loop.
                ReactiveUI.RxApp.MainThreadScheduler =
                    new System.Reactive.Concurrency.SynchronizationContextScheduler(new global::Android.App.MainLoopSynchronizationContext());
                IsInitialized = true;
            }
        }
    }
}
