/*
 * A one-way WPF converter that maps values of T to display strings from the dictionary it is
 * given, and falls back to the value's own ToString.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace Print3dMonitor
{
    /// <summary>
    ///   Converts the values of <typeparamref name="T"/> into their display strings.
    /// </summary>
    public sealed class ValueToStringConverter<T> : IValueConverter
    {
        private readonly IDictionary<T, string> _strings;

        public ValueToStringConverter(IDictionary<T, string> strings)
        {
            _strings = strings;
        }

        /// <inheritdoc />
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string text;
            // A T found in the dictionary gives its text. A T not in it, or a value of another
            // type, gives ToString. Null is not a T and gives null.
            return value is T key && _strings.TryGetValue(key, out text) ? text : value?.ToString();
        }

        /// <inheritdoc />
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only one-way bindings can use this converter; converting back always throws.
            throw new NotSupportedException();
        }
    }
}
