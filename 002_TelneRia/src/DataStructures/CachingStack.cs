using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Telneria.Helpers.Observables;

namespace Telneria.DataStructures
{
    /// <summary>
    ///     Implements stacks of unspecified IComparable type.
    /// </summary>
    public class CachingStack<T> where T : class, IComparable<T>
    {
        /// <summary>
        ///   Defines the stack size below which more elements are fetched (if applicable).
        /// </summary>
        private const uint CriticalSize = 100;

        /// <summary>
        ///   Defines the storage of the stack elements.
        /// </summary>
        private readonly GalmevexObservableSet<T> _stack;

        private readonly Func<Task<IEnumerable<T>>> _fetchMore;

        /// <summary>
        ///   Gets the number of stored elements in the stack.
        /// </summary>
        public int Count => _stack.Count;

        /// <summary>
        ///   Tests if any elements are stored in the stack.
        /// </summary>
        public bool IsEmpty => Count == 0;

        /// <summary>
        /// Only this constructor sets _fetchMore; stacks built with a comparer never refill
        /// themselves.
        /// </summary>
        public CachingStack(Func<Task<IEnumerable<T>>> fm)
        {
            _fetchMore = fm;
            _stack = new GalmevexObservableSet<T>();
        }

        public CachingStack(IComparer<T> comparer)
        {
            _stack = new GalmevexObservableSet<T>(comparer);
        }

        public void Push(T element)
        {
            _stack.Add(element);
        }

        /// <summary>
        /// Refills before popping whenever fewer than CriticalSize elements remain, so a fetch can
        /// run on every Pop once the source has little left. A null fetch result throws
        /// CantFillStackException even if elements are still stored.
        /// </summary>
        public async Task<T> Pop()
        {
            //Top up the reservoir when it runs low.
            if (_stack.Count < CriticalSize && _fetchMore != null)
            {
                var ret = await _fetchMore?.Invoke();
                if (ret != null)
                {
                    _stack.AddRange(ret);
                }
                else
                {
                    throw new CantFillStackException();
                }
            }

            if (!_stack.Any())
            {
                throw new InvalidOperationException("Caching stack is empty");
            }

            //otherwise, retrieve and remove the element
            var result = _stack[_stack.Count-1];
            _stack.RemoveAt(_stack.Count - 1);

            //return the element
            return result;
        }

        /// <summary>
        /// Top, Bottom and ToString throw on an empty stack.
        /// </summary>
        public T Top => _stack[_stack.Count - 1];

        public T Bottom => _stack[0];

        public override string ToString()
        {
            return string.Format("| {0}, ..., {1}",
                _stack[0], _stack[_stack.Count-1]);
        }

        public class CantFillStackException : Exception
        {
            public CantFillStackException() : base()
            {

            }
        }
    }
}
