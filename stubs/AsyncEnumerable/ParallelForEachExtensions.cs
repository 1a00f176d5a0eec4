// Stand-in for the AsyncEnumerator package (assembly AsyncEnumerable, namespace
// Dasync.Collections; not served here): ParallelForEachAsync over a sequence, all items at once.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Dasync.Collections
{
    public static class ParallelForEachExtensions
    {
        /// <summary>Starts the action for every item without waiting for the previous one and completes
        /// when all have; a failure of any item faults the returned task once all have finished.</summary>
        public static Task ParallelForEachAsync<T>(this IEnumerable<T> collection, Func<T, Task> asyncItemAction,
            CancellationToken cancellationToken = default)
        {
            if (collection == null) throw new ArgumentNullException(nameof(collection));
            if (asyncItemAction == null) throw new ArgumentNullException(nameof(asyncItemAction));
            var tasks = collection.Select(async item =>
            {
                cancellationToken.ThrowIfCancellationRequested();
                await asyncItemAction(item);
            }).ToList();
            return Task.WhenAll(tasks);
        }
    }
}
