/*
 * Builds concurrent dictionaries from sequences and compares two sequences as sets, where order
 * and repeated items don't count.
 */
namespace Nordeno.Linq {
    public static partial class EnumerableEx {
        public static System.Collections.Concurrent.ConcurrentDictionary<TKey, TSource> ToConcurrentDictionary<TSource, TKey>(this System.Collections.Generic.IEnumerable<TSource> items, System.Func<TSource, TKey> keySelector) {
            var result = new System.Collections.Concurrent.ConcurrentDictionary<TKey, TSource>();
            foreach (TSource item in items) {
                // TryAdd returns false when the key is already present, and the whole call then
                // throws, so the partly built dictionary is discarded.
                if (!result.TryAdd(keySelector(item), item)) {
                    throw new System.ArgumentException("An item with the same key has already been added.");
                }
            }
            return result;
        }

        /// <summary>
        /// Tells whether both sequences hold the same items, in any order.
        /// </summary>
        public static bool IsSameSet<T>(this System.Collections.Generic.IEnumerable<T> items, System.Collections.Generic.IEnumerable<T> other) {
            // Duplicates count once on both sides: {1,1,2} against {2,1} gives true, compared with
            // T's default equality.
            return new System.Collections.Generic.HashSet<T>(items).SetEquals(other);
        }
    }
}
