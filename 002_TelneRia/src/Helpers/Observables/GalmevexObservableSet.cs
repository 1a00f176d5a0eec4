using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Telneria.Helpers.Observables
{
    /// <summary>
    /// An observable collection kept sorted by its comparer, holding each element once: an element
    /// the comparer finds equal to one already held is not added again.
    /// </summary>
    public class GalmevexObservableSet<T> : ObservableCollection<T>
    {
        private readonly IComparer<T> _comparer;

        public GalmevexObservableSet() : this(Comparer<T>.Default)
        {
        }

        public GalmevexObservableSet(IComparer<T> comparer)
        {
            _comparer = comparer ?? Comparer<T>.Default;
        }

        public void AddRange(IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                Add(item);
            }
        }

        /// <summary>Puts the item at its sorted place, whatever index it is given.</summary>
        protected override void InsertItem(int index, T item)
        {
            int low = 0, high = Count - 1;
            while (low <= high)
            {
                var middle = (low + high) / 2;
                var order = _comparer.Compare(this[middle], item);
                if (order == 0)
                {
                    return;
                }

                if (order < 0)
                {
                    low = middle + 1;
                }
                else
                {
                    high = middle - 1;
                }
            }

            base.InsertItem(low, item);
        }
    }
}
