/*
 * Wraps an Rx BehaviorSubject so that OnNext, OnError and Dispose all run under one lock, keeping
 * a copy of the last value in _value. Value reads that copy under the same lock, so it still
 * answers after an error or Dispose, when BehaviorSubject.Value would throw.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Bluetooth.utils
{
    /// <summary>
    /// A behaviour subject whose notifications are serialised: new subscribers get the current
    /// value first, and Value stays readable after an error.
    /// </summary>
    public class BehaviorSyncSubject<T> : IDisposable
    {
        private readonly object _lock = new object();
        private readonly BehaviorSubject<T> _subject;
        private T _value;

        public BehaviorSyncSubject(T initial)
        {
            _value = initial;
            _subject = new BehaviorSubject<T>(initial);
        }

        public IObservable<T> Subj => _subject.AsObservable();

        public T Value
        {
            get
            {
                lock (_lock)
                {
                    return _value;
                }
            }
        }

        public void OnNext(T value)
        {
            lock (_lock)
            {
                // _value is set before publishing, so a subscriber that reads Value inside its
                // handler already sees the new value, because the lock is re-entrant on the same
                // thread.
                _value = value;
                _subject.OnNext(value);
            }
        }

        public void OnError(Exception error)
        {
            lock (_lock)
            {
                _subject.OnError(error);
            }
        }

        public void Dispose()
        {
            lock (_lock)
            {
                _subject.Dispose();
            }
        }
    }
}
