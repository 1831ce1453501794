/*
 * Adapts one comparison delegate to both the generic and the non-generic comparer interfaces.
 */
namespace Zendeno {
    /// <summary>
    /// A comparer that compares with the given function.
    /// </summary>
    public sealed class LambdaComparer<T> : System.Collections.Generic.IComparer<T>, System.Collections.IComparer {
        private readonly System.Func<T, T, int> _compare;

        public LambdaComparer(System.Func<T, T, int> compare) {
            _compare = compare;
        }

        public int Compare(T x, T y) {
            return _compare(x, y);
        }

        int System.Collections.IComparer.Compare(object x, object y) {
            // These casts throw for objects that are not a T; null passes only when T allows it.
            return _compare((T)x, (T)y);
        }
    }
}
