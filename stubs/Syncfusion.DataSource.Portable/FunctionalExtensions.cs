// Stand-in for the Syncfusion.Xamarin.DataSource package (not served here): the ForEach extension
// Telneria calls on its collections (AlarmTypesFilterPopUp).
using System;
using System.Collections.Generic;

namespace Syncfusion.DataSource.Extensions
{
    public static class FunctionalExtensions
    {
        /// <summary>Runs the action on each item, in order.</summary>
        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
                action(item);
        }
    }
}
