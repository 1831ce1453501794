/*
 * Converts an options object into a command-line argument sequence and back, using reflection over
 * the properties that carry the marker attribute. The property array is gathered once for each T
 * and shared by both directions. Serialize writes names in that array's order, while Deserialize
 * accepts them in any order. Each value is encoded by one of three rules chosen from the
 * property's declared type: object, IntPtr, or otherwise its TypeDescriptor converter in the
 * invariant culture. Deserialize applies the same rule in reverse.
 */
namespace Nordeno.Text {
    /// <summary>
    /// Marks a property of launch options that travels on the command line of the launched program.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Property)]
    public sealed class StartupArgumentAttribute : System.Attribute {
    }

    /// <summary>
    /// Turns the <see cref="StartupArgumentAttribute"/> properties of <typeparamref name="T"/> into "-Name value" arguments and back;
    /// properties left at their default are not written. An object value ([Serializable]) travels as its binary serialization in base64.
    /// </summary>
    public static class StartupArgumentSerializer<T> where T : new() {
        /// <summary>
        /// Built once per closed generic type. IsDefined with inherit false only sees the attribute
        /// where it is declared on the property itself.
        /// </summary>
        private static readonly System.Reflection.PropertyInfo[] _properties = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Where(typeof(T).GetProperties(), p => p.IsDefined(typeof(StartupArgumentAttribute), false)));

        public static System.Collections.Generic.IEnumerable<string> Serialize(T options) {
            foreach (System.Reflection.PropertyInfo property in _properties) {
                object value = property.GetValue(options);
                // A value type counts as default when it equals a fresh instance of its type, so
                // an int of 0, a false bool or IntPtr.Zero is omitted. Deserialize then leaves
                // that property as new T() set it.
                if (value == null || (property.PropertyType.IsValueType && value.Equals(System.Activator.CreateInstance(property.PropertyType)))) {
                    continue;
                }
                yield return "-" + property.Name;
                // The rule is chosen by the declared property type, not by the runtime type of the
                // value.
                if (property.PropertyType == typeof(object)) {
                    using (System.IO.MemoryStream stream = new System.IO.MemoryStream()) {
                        new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(stream, value);
                        yield return System.Convert.ToBase64String(stream.ToArray());
                    }
                }
                else if (value is System.IntPtr) {
                    // The pointer is widened to 64 bits and written in decimal, so 0x1A4 becomes
                    // "420".
                    yield return ((System.IntPtr)value).ToInt64().ToString(System.Globalization.CultureInfo.InvariantCulture);
                }
                else {
                    yield return System.ComponentModel.TypeDescriptor.GetConverter(property.PropertyType).ConvertToInvariantString(value);
                }
            }
        }

        public static T Deserialize(System.Collections.Generic.IEnumerable<string> args) {
            // Held as object so that, when T is a struct, SetValue changes this one boxed copy and
            // the final cast unboxes the filled-in result.
            object options = new T();
            using (System.Collections.Generic.IEnumerator<string> arg = args.GetEnumerator()) {
                while (arg.MoveNext()) {
                    string name = arg.Current;
                    // Each argument in name position is compared with every property name through
                    // Zendeno.CommandLine.MatchParameter, and the first match wins.
                    System.Reflection.PropertyInfo property = System.Array.Find(_properties, p => Zendeno.CommandLine.MatchParameter(name, p.Name));
                    // An unknown name, or a name with no value after it, is handed to
                    // ThrowBadArgument. A recognised name consumes the next argument as its value.
                    if (property == null || !arg.MoveNext()) {
                        Zendeno.CommandLine.ThrowBadArgument(name);
                    }
                    object value;
                    if (property.PropertyType == typeof(object)) {
                        using (System.IO.MemoryStream stream = new System.IO.MemoryStream(System.Convert.FromBase64String(arg.Current))) {
                            value = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Deserialize(stream);
                        }
                    }
                    else if (property.PropertyType == typeof(System.IntPtr)) {
                        // Parsed as a long to match the writer. On a 32-bit process, the IntPtr
                        // constructor throws OverflowException for a value beyond 32 bits.
                        value = new System.IntPtr(long.Parse(arg.Current, System.Globalization.CultureInfo.InvariantCulture));
                    }
                    else {
                        value = System.ComponentModel.TypeDescriptor.GetConverter(property.PropertyType).ConvertFromInvariantString(arg.Current);
                    }
                    property.SetValue(options, value);
                }
            }
            return (T)options;
        }
    }
}
