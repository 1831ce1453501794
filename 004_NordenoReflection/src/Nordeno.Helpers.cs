/*
 * Collects small helpers: sequence extensions that add, visit or gather items, an exception type
 * for defects, and a fail-fast that traces first. It also holds a stream writer with a chosen
 * format provider and a wrapper that turns a Win32 handle into a wait handle.
 */
namespace Nordeno.Linq {
    public static partial class EnumerableEx {
        /// <summary>
        /// Items are added one by one in order, and if Add throws, the items added before it stay
        /// in the collection.
        /// </summary>
        public static void AddRange<T>(this System.Collections.Generic.ICollection<T> collection, System.Collections.Generic.IEnumerable<T> items) {
            foreach (T item in items) {
                collection.Add(item);
            }
        }

        public static void ForEach<T>(this System.Collections.Generic.IEnumerable<T> items, System.Action<T> action) {
            foreach (T item in items) {
                action(item);
            }
        }

        /// <summary>
        /// A null comparer makes SortedDictionary use the key type's default comparer, and a
        /// duplicate key makes Add throw part way through.
        /// </summary>
        public static System.Collections.Generic.SortedDictionary<TKey, TValue> ToSortedDictionary<TSource, TKey, TValue>(this System.Collections.Generic.IEnumerable<TSource> items, System.Func<TSource, TKey> keySelector, System.Func<TSource, TValue> valueSelector, System.Collections.Generic.IComparer<TKey> comparer = null) {
            System.Collections.Generic.SortedDictionary<TKey, TValue> result = new System.Collections.Generic.SortedDictionary<TKey, TValue>(comparer);
            foreach (TSource item in items) {
                result.Add(keySelector(item), valueSelector(item));
            }
            return result;
        }

        public static System.Collections.Concurrent.ConcurrentDictionary<TKey, TValue> CreateConcurrentDictionary<TKey, TValue>() {
            return new System.Collections.Concurrent.ConcurrentDictionary<TKey, TValue>();
        }
    }
}
namespace Nordeno.CodeMaintenance {
    /// <summary>
    /// A condition that the code never expects: a defect, not an operational error.
    /// </summary>
    [System.Serializable]
    public class LogicErrorException : System.Exception {
        public LogicErrorException() {
        }

        public LogicErrorException(string message) : base(message) {
        }

        public LogicErrorException(string message, System.Exception innerException) : base(message, innerException) {
        }

        protected LogicErrorException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) {
        }
    }
}
namespace Nordeno {
    public static class EnvironmentEx {
        /// <summary>
        /// Writes the message and the exception to the trace and ends the process at once.
        /// </summary>
        public static void FailFast(string message, System.Exception exception) {
            // Tracing comes first because FailFast ends the process without running finally blocks
            // or finalizers.
            System.Diagnostics.Trace.WriteLine(message);
            System.Diagnostics.Trace.WriteLine(exception);
            System.Environment.FailFast(message, exception);
        }
    }
}
namespace Nordeno.IO {
    /// <summary>
    /// A stream writer that formats with the given format provider.
    /// </summary>
    public class StreamWriterWithFormatProvider : System.IO.StreamWriter {
        private readonly System.IFormatProvider _formatProvider;

        public StreamWriterWithFormatProvider(System.IFormatProvider formatProvider, System.IO.Stream stream, System.Text.Encoding encoding) : base(stream, encoding) {
            _formatProvider = formatProvider;
        }

        /// <summary>
        /// TextWriter's formatted Write and WriteLine overloads read FormatProvider, so numbers and
        /// dates follow the given provider.
        /// </summary>
        public override System.IFormatProvider FormatProvider {
            get {
                return _formatProvider;
            }
        }
    }
}
namespace Zendeno {
    public static partial class Utilities {
        /// <summary>
        /// Wraps a Win32 handle that the caller keeps owning into a wait handle.
        /// </summary>
        public static System.Threading.WaitHandle GetWaitHandleFromWin32Handle(System.IntPtr handle) {
            // ownsHandle is false, so disposing the returned wait handle leaves the Win32 handle
            // open; the caller must keep it open for as long as the wait handle is in use.
            return new System.Threading.ManualResetEvent(false) {
                SafeWaitHandle = new Microsoft.Win32.SafeHandles.SafeWaitHandle(handle, false)
            };
        }
    }
}
