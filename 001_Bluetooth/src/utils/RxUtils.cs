using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Bluetooth.utils
{
    public static class RxUtils
    {
        /// <summary>
        /// Awaits the task until the token cancels; the task itself goes on, but its result is no
        /// longer awaited.
        /// </summary>
        public static Task<T> ToCancellableTask<T>(Func<CancellationToken, Task<T>> func, CancellationToken token)
        {
            return func(token).WaitAsync(token);
        }

        public static Task<T> ToCancellableTask<T>(Func<Task<T>> func, CancellationToken token)
        {
            return func().WaitAsync(token);
        }

        public static Task InvokeOnMainThreadAsync(Func<Task> func, CancellationToken token)
        {
            return MainThread.InvokeOnMainThreadAsync(func).WaitAsync(token);
        }

        /// <summary>Cuts the sequence into pieces of at most size items.</summary>
        public static IEnumerable<IEnumerable<T>> Split<T>(this IEnumerable<T> source, int size)
        {
            return source.Chunk(size);
        }

        /// <summary>
        /// Runs the source, then after each completion waits delay and runs it again.
        /// </summary>
        public static IObservable<T> RepeatAfterDelay<T>(this IObservable<T> source, TimeSpan delay)
        {
            return source.Concat(Observable.Empty<T>().Delay(delay)).Repeat();
        }

        public static void Add(this CompositeDisposable disposable, Action action)
        {
            disposable.Add(Disposable.Create(action));
        }

        public static IDisposable Subscribe<T>(this IObservable<T> source, Action action)
        {
            return source.Subscribe(_ => action());
        }

        public static IDisposable DisposedBy(this IDisposable item, CompositeDisposable disposable)
        {
            disposable.Add(item);
            return item;
        }
    }
}
