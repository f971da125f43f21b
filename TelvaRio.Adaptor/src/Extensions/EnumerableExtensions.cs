/*
 * Adds an eager ForEach to any sequence; it runs the action on each item in order.
 */
using System;
using System.Collections.Generic;

namespace TelvaRio.Adaptor.Extensions
{
    public static class EnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> enumerable, Action<T> action)
        {
            // An exception thrown by the action stops the loop, and later items are not visited.
            foreach (var item in enumerable)
            {
                action(item);
            }
        }
    }
}
