using System;
using System.Collections.Generic;

namespace Telneria.Helpers
{
    /// <summary>Folds of a sequence into one value, first item first.</summary>
    public static class FunctionalExtensions
    {
        /// <summary>Starts from seed and combines it with each item in turn.</summary>
        public static TAccumulate FoldLeft<TSource, TAccumulate>(this IEnumerable<TSource> source,
            Func<TAccumulate, TSource, TAccumulate> func, TAccumulate seed)
        {
            var result = seed;
            foreach (var item in source)
            {
                result = func(result, item);
            }
            return result;
        }

        /// <summary>Same as FoldLeft.</summary>
        public static TAccumulate Fold<TSource, TAccumulate>(this IEnumerable<TSource> source,
            Func<TAccumulate, TSource, TAccumulate> func, TAccumulate seed) =>
            FoldLeft(source, func, seed);
    }
}
