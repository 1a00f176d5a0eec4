/*
 * Keeps a list of observers and pushes values, errors or completion to them in subscription order.
 * Each subscription returns a disposer that holds the same list, so disposing it removes that
 * observer directly from the shared list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telneria.Helpers.Observables
{
    public class Observable<T> : IObservable<T>
    {
        private readonly List<IObserver<T>> _observers;

        public Observable()
        {
            _observers = new List<IObserver<T>>();
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            // A repeat subscription is not added a second time, but it still gets its own
            // disposer.
            if (!_observers.Contains(observer))
            {
                _observers.Add(observer);
            }

            return new Unsubscriber(_observers, observer);
        }

        public void Track(T loc)
        {
            foreach (var observer in _observers)
            {
                observer.OnNext(loc);
            }
        }

        public void Error(Exception e)
        {
            foreach (var observer in _observers)
            {
                observer.OnError(e);
            }
        }

        public void EndTransmission()
        {
            // Iterates over a copy because an observer may dispose its subscription inside
            // OnCompleted, which would change the list during the loop. The Contains check skips
            // observers that an earlier callback already removed.
            foreach (var observer in _observers.ToArray())
            {
                if (_observers.Contains(observer))
                {
                    observer.OnCompleted();
                }
            }
            // After clearing, later Track or Error calls reach no one until observers subscribe
            // again.
            _observers.Clear();
        }

        private class Unsubscriber : IDisposable
        {
            private readonly IObserver<T> _observer;
            private readonly List<IObserver<T>> _observers;

            public Unsubscriber(List<IObserver<T>> observers, IObserver<T> observer)
            {
                _observers = observers;
                _observer = observer;
            }

            public void Dispose()
            {
                if (_observers.Contains(_observer))
                {
                    _observers.Remove(_observer);
                }
            }
        }
    }
}
