/*
 * Treats a null collection the same as one with no elements.
 */
using System.Collections.Generic;

namespace StarTaker.Utility
{
    public static class ICollectionExtensions
    {
        public static bool IsNullOrEmpty<T>(this ICollection<T> collection)
        {
            return (collection == null) || (collection.Count == 0);
        }
    }
}
