namespace Nordeno.Linq {
    public static partial class EnumerableEx {
        /// <summary>
        /// Tells whether the sequence holds exactly <paramref name="count"/> items, reading at most one item more.
        /// </summary>
        public static bool HasExactly<T>(this System.Collections.Generic.IEnumerable<T> items, int count) {
            int found = 0;
            using (var enumerator = items.GetEnumerator()) {
                while (found <= count && enumerator.MoveNext()) {
                    found++;
                }
            }
            return found == count;
        }
    }
}
