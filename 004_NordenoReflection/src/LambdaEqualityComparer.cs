/*
 * Adapts two delegates to an equality comparer; they must agree, so items the first calls equal
 * get equal hash codes from the second.
 */
namespace Zendeno {
    /// <summary>
    /// An equality comparer that compares and hashes with the given functions.
    /// </summary>
    public sealed class LambdaEqualityComparer<T> : System.Collections.Generic.IEqualityComparer<T> {
        private readonly System.Func<T, T, bool> _equals;
        private readonly System.Func<T, int> _getHashCode;

        public LambdaEqualityComparer(System.Func<T, T, bool> equals, System.Func<T, int> getHashCode) {
            _equals = equals;
            _getHashCode = getHashCode;
        }

        public bool Equals(T x, T y) {
            return _equals(x, y);
        }

        public int GetHashCode(T obj) {
            // Nothing here checks for null; whether a null item works depends on the given
            // function.
            return _getHashCode(obj);
        }
    }
}
