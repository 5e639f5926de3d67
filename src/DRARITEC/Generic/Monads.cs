/*
 * Gives any sequence a List-style ForEach that runs the action on each item in enumeration order.
 */
using System;
using System.Collections.Generic;

namespace DRARITEC.Generic.Monads
{
    public static class EnumerableMonads
    {
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
                action(item);
        }
    }
}
