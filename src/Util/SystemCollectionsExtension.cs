using System;
using System.Collections.Generic;

namespace Z_XiakePre_Pllugin.Util
{
    public static class SystemCollectionsExtension
    {
        public static bool IsNullOrEmpty<T>(this ICollection<T> collection)
        {
            return collection == null || collection.Count == 0;
        }

        public static bool IsNotNullAndEmpty<T>(this ICollection<T> collection)
        {
            return !collection.IsNullOrEmpty();
        }

        /// <summary>
        /// Removes every element that matches and returns how many were removed.
        /// </summary>
        public static int RemoveIf<T>(this List<T> list, Predicate<T> match)
        {
            return list.RemoveAll(match);
        }

        /// <summary>
        /// The value of the key, or default when the dictionary lacks it.
        /// </summary>
        public static TValue Get<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key)
        {
            dictionary.TryGetValue(key, out TValue value);
            return value;
        }
    }
}
