/*
 * Small collection helpers: IsEmpty treats a null sequence as empty, and RandomElement picks an
 * index with Unity's Random.Range, whose integer upper bound is exclusive.
 */
using System.Collections.Generic;
using System.Linq;

namespace DRARITEC.Generic.Extensions
{
    public static class CollectionExtensions
    {
        public static bool IsEmpty<T>(this IEnumerable<T> source)
        {
            return source == null || !source.Any();
        }

        public static T RandomElement<T>(this IList<T> source)
        {
            return source[UnityEngine.Random.Range(0, source.Count)];
        }
    }
}
