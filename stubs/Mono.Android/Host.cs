// Stand-in for Android's main thread (Looper/Handler and the process that Android starts): there is no
// Android here, so AndroidHost is the loop a launcher runs. One thread runs queued actions in order, with a
// SynchronizationContext so that awaits on it come back to it, as on Android's UI thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Android.App
{
    /// <summary>The main loop (the stand-in's own API, not an Android type).</summary>
    public static class AndroidHost
    {
        static readonly object Gate = new object();
        static readonly Queue<Action> Queue = new Queue<Action>();
        static readonly HashSet<Timer> Timers = new HashSet<Timer>();
        static bool _quit;
        static Thread _mainThread;
        static string _dataDirectory;

        /// <summary>The thread that runs the loop (null before Run/Start).</summary>
        public static Thread MainThread => _mainThread;
        public static bool IsRunning { get; private set; }
        public static bool IsMainThread => _mainThread != null && Thread.CurrentThread == _mainThread;

        /// <summary>Raised (on the thread that failed) for every exception that escapes a posted action.</summary>
        public static event Action<Exception> UnhandledException;
        /// <summary>Raised when the loop has stopped.</summary>
        public static event Action Quitted;
        public static List<Exception> UnhandledExceptions { get; } = new List<Exception>();

        /// <summary>Root of the app's private folders (files, cache, external). Default: $TELNERIA_ANDROID_DATA or a temp folder.</summary>
        public static string DataDirectory
        {
            get => _dataDirectory ??= Environment.GetEnvironmentVariable("TELNERIA_ANDROID_DATA")
                   ?? Path.Combine(Path.GetTempPath(), "telneria-android");
            set => _dataDirectory = value;
        }

        internal static string Folder(string name)
        {
            var path = Path.Combine(DataDirectory, name);
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>Runs the loop on the calling thread until Quit().</summary>
        public static void Run()
        {
            lock (Gate)
            {
                if (IsRunning) throw new InvalidOperationException("The main loop is already running.");
                IsRunning = true;
                _quit = false;
                _mainThread = Thread.CurrentThread;
            }
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(new MainLoopSynchronizationContext());
            try
            {
                while (true)
                {
                    Action action;
                    lock (Gate)
                    {
                        while (Queue.Count == 0 && !_quit) Monitor.Wait(Gate);
                        if (_quit) { Queue.Clear(); break; }
                        action = Queue.Dequeue();
                    }
                    try { action(); }
                    catch (Exception e) { Report(e); }
                }
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
                lock (Gate) { IsRunning = false; }
                Quitted?.Invoke();
            }
        }

        /// <summary>Starts the loop on a new thread named "main" and returns once it runs.</summary>
        public static Thread Start()
        {
            lock (Gate) if (IsRunning) return _mainThread;
            var started = new ManualResetEventSlim();
            var thread = new Thread(() => { Post(started.Set); Run(); }) { Name = "main", IsBackground = true };
            thread.Start();
            started.Wait();
            return thread;
        }

        /// <summary>Queues an action for the main loop (it may be posted before the loop runs).</summary>
        public static void Post(Action action)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            lock (Gate)
            {
                Queue.Enqueue(action);
                Monitor.PulseAll(Gate);
            }
        }

        /// <summary>
        /// How many times faster than real time the delays of PostDelayed (Handler.PostDelayed,
        /// Device.StartTimer) run out: 1, real time, unless a test lets a long countdown pass quickly.
        /// </summary>
        public static double TimerSpeed { get; set; } = 1;

        /// <summary>Runs the action on the main loop after the delay.</summary>
        public static void PostDelayed(Action action, TimeSpan delay)
        {
            delay = TimeSpan.FromTicks((long)(delay.Ticks / TimerSpeed));
            if (delay <= TimeSpan.Zero) { Post(action); return; }
            Timer timer = null;
            timer = new Timer(_ =>
            {
                lock (Timers) Timers.Remove(timer);
                timer.Dispose();
                Post(action);
            }, null, Timeout.Infinite, Timeout.Infinite);
            lock (Timers) Timers.Add(timer); // keeps the timer from being collected before it fires
            timer.Change(delay, Timeout.InfiniteTimeSpan);
        }

        /// <summary>Stops the loop: Run() returns, actions still queued are dropped.</summary>
        public static void Quit()
        {
            lock (Gate)
            {
                _quit = true;
                Monitor.PulseAll(Gate);
            }
        }

        public static Task InvokeAsync(Action action) => InvokeAsync(() => { action(); return true; });

        public static Task<T> InvokeAsync<T>(Func<T> func)
        {
            var tcs = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(() =>
            {
                try { tcs.SetResult(func()); }
                catch (Exception e) { tcs.SetException(e); }
            });
            return tcs.Task;
        }

        public static Task<T> InvokeAsync<T>(Func<Task<T>> func)
        {
            var tcs = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(async () =>
            {
                try { tcs.SetResult(await func()); }
                catch (Exception e) { tcs.SetException(e); }
            });
            return tcs.Task;
        }

        /// <summary>Completes once the loop has nothing queued (timers and I/O still in flight are not waited for).</summary>
        public static Task IdleAsync()
        {
            var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            int rounds = 0;
            void Check()
            {
                bool empty;
                lock (Gate) empty = Queue.Count == 0;
                if (empty || ++rounds > 10000) tcs.TrySetResult(true); else Post(Check);
            }
            Post(Check);
            return tcs.Task;
        }

        /// <summary>Creates the activity on the main loop, gives it the intent (default: MAIN) and the orientation its
        /// [Activity] declares, and runs OnCreate, OnStart, OnResume as Android does.</summary>
        public static Task<TActivity> LaunchAsync<TActivity>(Content.Intent intent = null, OS.Bundle savedInstanceState = null)
            where TActivity : Activity, new()
        {
            return InvokeAsync(() =>
            {
                var activity = new TActivity { Intent = intent ?? new Content.Intent(Content.Intent.ActionMain) };
                if (System.Reflection.CustomAttributeExtensions.GetCustomAttribute<ActivityAttribute>(typeof(TActivity)) is { } declared)
                    activity.RequestedOrientation = declared.ScreenOrientation;
                activity.PerformCreate(savedInstanceState);
                activity.PerformStart();
                activity.PerformResume();
                return activity;
            });
        }

        /// <summary>Delivers a new intent to a running (SingleTop) activity, on the main loop.</summary>
        public static Task DeliverNewIntentAsync(Activity activity, Content.Intent intent)
            => InvokeAsync(() => activity.PerformNewIntent(intent));

        /// <summary>Records an exception that escaped the app's code on the main loop (printed to standard error).</summary>
        public static void Report(Exception e)
        {
            lock (UnhandledExceptions) UnhandledExceptions.Add(e);
            Console.Error.WriteLine("[host] unhandled exception: " + e);
            try { UnhandledException?.Invoke(e); } catch { }
        }
    }

    /// <summary>Work posted to it runs on the host's main loop.</summary>
    public sealed class MainLoopSynchronizationContext : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object state) => AndroidHost.Post(() => d(state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (AndroidHost.IsMainThread) { d(state); return; }
            AndroidHost.InvokeAsync(() => d(state)).GetAwaiter().GetResult();
        }

        public override SynchronizationContext CreateCopy() => this;
    }
}

namespace Android.OS
{
    /// <summary>Stand-in for android.os.Looper: the main looper is AndroidHost's loop.</summary>
    public sealed class Looper : Java.Lang.Object
    {
        Looper() { }
        public static Looper MainLooper { get; } = new Looper();
        public static Looper MyLooper() => Android.App.AndroidHost.IsMainThread ? MainLooper : null;
        public bool IsCurrentThread => Android.App.AndroidHost.IsMainThread;
        public void Quit() => Android.App.AndroidHost.Quit();
    }

    /// <summary>Stand-in for android.os.Handler on the main looper.</summary>
    public class Handler : Java.Lang.Object
    {
        public Handler() { }
        public Handler(Looper looper) { }
        public Looper Looper => Looper.MainLooper;
        public bool Post(Action action) { Android.App.AndroidHost.Post(action); return true; }
        public bool PostDelayed(Action action, long delayMillis)
        {
            Android.App.AndroidHost.PostDelayed(action, TimeSpan.FromMilliseconds(delayMillis));
            return true;
        }
    }
}
