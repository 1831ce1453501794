/*
 * Value converters and control subclasses for WPF bindings and templates. The converters turn
 * bound values into numbers, booleans, strings and margins; most accept only one direction and
 * throw from ConvertBack. The p3d controls subclass standard list, grid and tooltip controls, add
 * dependency properties for empty-list content and tooltip text, and point each control at a
 * default style keyed by its own type. ToolTipInfo adds attached properties to any Control:
 * setting ShortDescription marks the control and subscribes to its Initialized event. When that
 * event fires, a p3dToolTip is built from the attached Title, ShortDescription and
 * LongDescription.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Threading;

namespace Zendeno.ControlLibrary
{
    #region ValueConverters

    #region MathFloatConverter
    /// <summary>
    /// Applies Sum, Multiply or Divide to the bound value and ConverterParameter, both read as
    /// floats, and can clamp the result; ConvertBack undoes only the operations that are not
    /// clamped.
    /// </summary>
    [ValueConversion(typeof(float), typeof(float))]
    [Description("ValueConverter: Performs basic math operation (multiply or sum) on a value and the ConverterParameter.")]
    public sealed class MathFloatConverter : IValueConverter
    {
        /// <summary>
        /// Each *Limits member does the same arithmetic as its plain counterpart, then clamps the
        /// result to [Minimum, Maximum].
        /// </summary>
        public enum MathOperation
        {
            Sum,
            SumLimits,
            Multiply,
            MultiplyLimits,
            Divide,
            DivideLimits,
        }

        /// <summary>
        /// Left unset, this is Sum, because Sum is the enum's first member (value 0).
        /// </summary>
        public MathOperation currentOperation
        {
            get;
            set;
        }

        /// <summary>
        /// Both default to 0, so a *Limits operation used without setting them clamps every result
        /// to 0.
        /// </summary>
        public float Minimum { get; set; }
        public float Maximum { get; set; }

        #region IValueConverter Members
        /// <summary>
        /// Returns a boxed float; there is no try/catch here, so a value or parameter that cannot
        /// be read as a number throws instead of yielding a fallback.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A missing value or parameter gives null rather than a number.
            if (value == null || parameter == null)
            {
                return null;
            }

            // InvariantCulture means a string parameter must use a dot as the decimal separator:
            // "0.5" is read as one half whatever the UI culture is.
            var convValue = System.Convert.ToSingle(value, CultureInfo.InvariantCulture);
            var convParam = System.Convert.ToSingle(parameter, CultureInfo.InvariantCulture);
            var retVal = 0f;

            switch (currentOperation)
            {
                case MathOperation.Sum:
                    retVal = convValue + convParam;
                    break;
                case MathOperation.SumLimits:
                    retVal = convValue + convParam;
                    // Clamp: with Minimum 0 and Maximum 10, value 8 plus parameter 3 gives 11, and
                    // Min(10, Max(0, 11)) gives 10; if Minimum exceeds Maximum, the outer Min
                    // makes the result Maximum.
                    retVal = Math.Min(Maximum, Math.Max(Minimum, retVal));
                    break;
                case MathOperation.Multiply:
                    retVal = convValue * convParam;
                    break;
                case MathOperation.MultiplyLimits:
                    retVal = convValue * convParam;
                    retVal = Math.Min(Maximum, Math.Max(Minimum, retVal));
                    break;
                case MathOperation.Divide:
                    // Float division does not throw on a zero parameter: 5/0 yields
                    // PositiveInfinity and 0/0 yields NaN.
                    retVal = convValue / convParam;
                    break;
                case MathOperation.DivideLimits:
                    retVal = convValue / convParam;
                    retVal = Math.Min(Maximum, Math.Max(Minimum, retVal));
                    break;
                default:
                    // Reached only when currentOperation holds an integer cast to the enum that
                    // matches no declared member.
                    throw new InvalidEnumArgumentException();
            }

            return retVal;
        }

        /// <summary>
        /// Inverts Convert for the plain operations: Sum subtracts the parameter, Multiply divides
        /// by it, Divide multiplies by it. With Multiply and parameter 2, a target value of 10
        /// gives back 5.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || parameter == null)
            {
                return null;
            }

            // An empty string in either argument gives null, the same result as a null argument.
            if ((value is string && (string)value == string.Empty) || (parameter is string && (string)parameter == string.Empty))
            {
                return null;
            }

            // Any exception from parsing or arithmetic is caught below, so ConvertBack never
            // throws for bad numeric input.
            try
            {
                var convValue = System.Convert.ToSingle(value, CultureInfo.InvariantCulture);
                var convParam = System.Convert.ToSingle(parameter, CultureInfo.InvariantCulture);
                var retVal = 0f;

                switch (currentOperation)
                {
                    case MathOperation.Sum:
                        retVal = convValue - convParam;
                        break;
                    case MathOperation.SumLimits:
                        // A clamped result maps back to many source values (with Maximum 10, every
                        // sum of 10 or more gives 10), so the limited operations return the string
                        // "invalid" instead of a number.
                        return "invalid";
                    case MathOperation.Multiply:
                        retVal = convValue / convParam;
                        break;
                    case MathOperation.MultiplyLimits:
                        return "invalid";
                    case MathOperation.Divide:
                        retVal = convValue * convParam;
                        break;
                    case MathOperation.DivideLimits:
                        return "invalid";
                    default:
                        throw new InvalidEnumArgumentException();
                }

                return retVal;
            }
            catch
            {
                // The catch also covers the InvalidEnumArgumentException thrown by the default
                // case, so an undefined operation also yields "invalid" here.
                return "invalid";
            }
        }
        #endregion
    }
    #endregion

    #region IsNullConverter
    /// <summary>
    /// Turns a null check into a bool. ConditionToUse picks whether null maps to true (Equal) or to
    /// false (NotEqual).
    /// </summary>
    [ValueConversion(typeof(Object), typeof(Boolean))]
    [DescriptionAttribute("ValueConverter: Compares value against NULL, you need to set ConditionToUse (Equal, NotEqual).")]
    public class IsNullConverter : IValueConverter
    {
        public enum Condition
        {
            Equal,
            NotEqual
        }

        /// <summary>
        /// Defaults to Equal, the first enum member, so an unconfigured converter returns true for
        /// null.
        /// </summary>
        public Condition ConditionToUse { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool isEqual = value == null;

            switch (ConditionToUse)
            {
                case Condition.Equal:
                    return isEqual;
                case Condition.NotEqual:
                    return !isEqual;
                default:
                    break;
            }

            // Reached only for a cast integer that matches no Condition member; it then behaves
            // like Equal.
            return isEqual;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new InvalidOperationException("IsNullConverter can only be used OneWay.");
        }
    }
    #endregion

    #region IsStringNullOrEmptyConverter
    /// <summary>
    /// Returns true for null, for an empty string and for any value that is not a string.
    /// </summary>
    [ValueConversion(typeof(string), typeof(Boolean))]
    [DescriptionAttribute("ValueConverter: Returns true if string is NULL or EMPTY")]
    public class IsStringNullOrEmptyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The 'as' cast turns a non-string value such as the int 5 into null, so such values
            // also give true.
            return string.IsNullOrEmpty(value as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new InvalidOperationException("IsStringNullOrEmptyConverter can only be used OneWay.");
        }
    }
    #endregion

    #region DoubleFormatterConverter
    /// <summary>
    /// Formats a number as a byte size, a percentage or a rounded value, chosen by ConvertionToUse,
    /// with Precision decimal places.
    /// </summary>
    [ValueConversion(typeof(double), typeof(string))]
    [DescriptionAttribute("ValueConverter: Formats double, you need to set Precision and ConvertionType " +
        "*) Bytes: input should be in Bytes to return 'B, KB, MB, GB' " +
        " *) Percentage: input should lie between 0 and 1 to return between 0 and 100" +
        " *) Rounding: returns same value, but rounded.")]
    public sealed class DoubleFormatterConverter : IValueConverter
    {
        public enum ConvertionType
        {
            Bytes,
            Percentage,
            Rounding
        }

        /// <summary>
        /// Left unset, ConvertionToUse is Bytes and Precision is 0. Math.Round(double, int) throws
        /// ArgumentOutOfRangeException for a Precision outside 0 to 15.
        /// </summary>
        public ConvertionType ConvertionToUse { get; set; }
        public int Precision { get; set; }

        #region IValueConverter Members
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double convertedValue = System.Convert.ToDouble(value);

            switch (ConvertionToUse)
            {
                case ConvertionType.Bytes:
                    // Only the Bytes branch checks for null; in the other branches null arrives as
                    // 0, so Percentage shows "0 %".
                    if (value == null)
                    {
                        return "0";
                    }

                    // Thresholds are strict: exactly 1024 stays "1024 B". 1536 with Precision 1 is
                    // 1.5 KB, and 3221225472 is 3 GB.
                    if (convertedValue > 1024 * 1024 * 1024)
                    {
                        return System.Math.Round(convertedValue / (1024 * 1024 * 1024), Precision) + " GB";
                    }
                    else if (convertedValue > 1024 * 1024)
                    {
                        return System.Math.Round(convertedValue / (1024 * 1024), Precision) + " MB";
                    }
                    else if (convertedValue > 1024)
                    {
                        return System.Math.Round(convertedValue / 1024, Precision) + " KB";
                    }
                    else
                    {
                        // Byte counts of 1024 or less are not rounded, so Precision has no effect
                        // here.
                        return convertedValue + " B";
                    }
                case ConvertionType.Percentage:
                    // The input is a fraction: 0.1234 with Precision 1 becomes 12.34, rounded to
                    // 12.3, giving "12.3 %". The number-to-text step uses the thread's current
                    // culture, not the culture argument.
                    return System.Math.Round(convertedValue * 100, Precision) + " %";
                case ConvertionType.Rounding:
                    // Unlike the other branches this returns a double, not a string, and leaves
                    // the final formatting to the binding target.
                    return System.Math.Round(convertedValue, Precision);
                default:
                    // Reached only for a cast integer that matches no ConvertionType member; the
                    // converted number is returned unchanged.
                    return convertedValue;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new InvalidOperationException("BytesFormatterConverter can only be used OneWay.");
        }
        #endregion
    }
    #endregion

    #region TimeSpanConverter
    [ValueConversion(typeof(TimeSpan), typeof(string))]
    [DescriptionAttribute("ValueConverter: Formats TimeSpan to days, h / h m / m s / s")]
    public sealed class TimeSpanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a boxed TimeSpan; unboxing null throws NullReferenceException and
            // any other type throws InvalidCastException.
            var timeSpan = (TimeSpan)value;

            // The coarsest non-zero unit chooses the format, and smaller units are dropped: 1 day
            // 3 h 20 m shows as "1 day(s) 3 h".
            if (timeSpan.Days > 0)
            {
                return timeSpan.ToString(@"%d' day(s) '%h' h'");
            }

            if (timeSpan.Hours > 0)
            {
                // 2 h 5 m 9 s shows as "2 h 05 m". The mm specifier pads minutes to two digits;
                // seconds are dropped.
                return timeSpan.ToString(@"h' h 'mm' m'");
            }

            if (timeSpan.Minutes > 0)
            {
                // 4 m 7 s shows as "4 m 07 s"; a span under one minute falls through to the
                // seconds-only format, e.g. "45 s".
                return timeSpan.ToString(@"m' m 'ss' s'");
            }

            return timeSpan.ToString(@"s' s'");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new InvalidOperationException("TimeSpanConverter can only be used OneWay.");
        }
    }
    #endregion

    #region StringFormatterConverter
    [ValueConversion(typeof(object), typeof(object))]
    [DescriptionAttribute("StringFormatter for perfrom operations on strings: Remove newlines, Split at :")]
    public sealed class StringFormatterConverter : IValueConverter
    {
        /// <summary>
        /// Setting options are read on every Convert call, so changing them affects later
        /// conversions of the same instance.
        /// </summary>
        private bool formatRemoveNewLines = false;
        private bool formatSplitString = false;
        private int formatSplitStringIndex = 0;
        /// <summary>
        /// Splitting always uses ':'; no property exposes this array.
        /// </summary>
        private char[] formatSplitStringChars = new char[] { ':' };

        public bool FormatRemoveNewLines
        {
            get { return formatRemoveNewLines; }
            set { formatRemoveNewLines = value; }
        }

        public bool FormatSplitString
        {
            get { return formatSplitString; }
            set { formatSplitString = value; }
        }

        public int FormatSplitStringIndex
        {
            get { return formatSplitStringIndex; }
            set { formatSplitStringIndex = value; }
        }

        #region IValueConverter Members
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Non-string values, null included, pass through unchanged, so the converter can sit
            // on bindings of any type.
            if (!(value is string) || value == null)
            {
                return value;
            }

            string text = (string)value;

            if (formatRemoveNewLines)
            {
                // Environment.NewLine and "\r\n" are replaced before the single "\n" and "\r", so
                // a CRLF pair becomes one space, not two.
                text = text.Replace(Environment.NewLine, " ").Replace("\r\n", " ").Replace("\n", " ").Replace("\r", " ");
            }

            if (formatSplitString)
            {
                string[] splitStrings = text.Split(formatSplitStringChars);
                // The index is clamped to the parts that exist: splitting "Key:Val:More" gives Val
                // for index 1, More for index 5 and Key for index -1; a text without ':' is
                // returned whole.
                text = splitStrings[Math.Max(0, Math.Min(formatSplitStringIndex, splitStrings.Length - 1))];
            }

            return text;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new InvalidOperationException("StringFormatterConverter can only be used OneWay.");
        }
        #endregion
    }
    #endregion

    #region StringStartsWithConverter
    [ValueConversion(typeof(string), typeof(Boolean))]
    [DescriptionAttribute("StringSearcher: Checks if the string starts with the given parameter")]
    public sealed class StringStartsWithConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null || parameter == null)
            {
                return false;
            }

            if (!(value is string) || !(parameter is string))
            {
                return false;
            }

            string text = (string)value;
            string searchText = (string)parameter;

            // The match ignores case under invariant culture rules, so "Hello" starts with "he".
            // An empty parameter always matches.
            return text.StartsWith(searchText, true, CultureInfo.InvariantCulture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new InvalidOperationException("StringStartsWithConverter can only be used OneWay.");
        }
    }
    #endregion

    #region LevelToMarginConverter
    [ValueConversion(typeof(int), typeof(Thickness))]
    [DescriptionAttribute("LevelToMarginConverter: Converts a level to a margin -> to create a tree view")]
    public class LevelToMarginConverter : IValueConverter
    {
        public int LeftMargin { get; set; }
        public int OtherMargin { get; set; }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a boxed int; null or another numeric type such as a long makes the
            // unboxing cast throw.
            int level = (int)value;
            // Only the left margin grows with the level: with LeftMargin 10 and OtherMargin 2,
            // level 3 gives Thickness(30, 2, 2, 2).
            return new Thickness(LeftMargin * level, OtherMargin, OtherMargin, OtherMargin);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new InvalidOperationException("LevelToMarginConverter can only be used OneWay.");
        }
    }
    #endregion

    #endregion

    #region Controls

    #region p3dDataGrid
    /// <summary>
    /// DataGrid with properties for its template: header context menu on or off, and content to
    /// show when there are no items.
    /// </summary>
    [Description("Default DataGrid with additional properties: ShowHeaderContextMenu, NoItemsTemplate, NoItemsContent, ShowNoItemsContent")]
    public class p3dDataGrid : DataGrid
    {
        #region Dependency properties

        /// <summary>
        /// Defaults to true, so the header context menu is shown unless turned off.
        /// </summary>
        public static readonly DependencyProperty ShowHeaderContextMenuProperty =
            DependencyProperty.Register("ShowHeaderContextMenu", typeof(Boolean), typeof(p3dDataGrid), new UIPropertyMetadata(true));

        public static readonly DependencyProperty NoItemsTemplateProperty =
            DependencyProperty.Register("NoItemsTemplate", typeof(DataTemplate), typeof(p3dDataGrid));

        public static readonly DependencyProperty NoItemsContentProperty =
            DependencyProperty.Register("NoItemsContent", typeof(Object), typeof(p3dDataGrid), new UIPropertyMetadata("No items"));

        #region Description
        [Description("Shows the NoItemsContent if set to true. Default=true")]
        #endregion
        public static readonly DependencyProperty ShowNoItemsContentProperty =
            DependencyProperty.Register("ShowNoItemsContent", typeof(Boolean), typeof(p3dDataGrid), new UIPropertyMetadata(true));

        #endregion

        #region Properties

        [Description("If set to false, the header will not show the contextmenu to choose which columns are displayed. Default=true")]
        public Boolean ShowHeaderContextMenu
        {
            get { return (Boolean)GetValue(ShowHeaderContextMenuProperty); }
            set { SetValue(ShowHeaderContextMenuProperty, value); }
        }

        #region Description
        [Description("(optional) Template for NoItemsContent.")]
        #endregion
        public DataTemplate NoItemsTemplate
        {
            get { return (DataTemplate)GetValue(NoItemsTemplateProperty); }
            set { SetValue(NoItemsTemplateProperty, value); }
        }

        #region Description
        [Description("Object to display when there are no items in the ListView. Default='No Items'")]
        #endregion
        public Object NoItemsContent
        {
            get { return GetValue(NoItemsContentProperty); }
            set
            {
                // The comparison is by reference for this Object-typed property, so SetValue is
                // skipped only when the same instance is set again.
                if (value != this.NoItemsContent)
                {
                    SetValue(NoItemsContentProperty, value);
                }
            }
        }

        public Boolean ShowNoItemsContent
        {
            get { return (Boolean)GetValue(ShowNoItemsContentProperty); }
            set { SetValue(ShowNoItemsContentProperty, value); }
        }

        #endregion

        /// <summary>
        /// Overriding DefaultStyleKey makes WPF look for a default style keyed by p3dDataGrid
        /// instead of the base DataGrid style. The NoItems properties affect the display only
        /// through that template.
        /// </summary>
        static p3dDataGrid()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(p3dDataGrid), new FrameworkPropertyMetadata(typeof(p3dDataGrid)));
        }
    }
    #endregion

    #region p3dItemsControl
    /// <summary>
    /// ItemsControl with the same empty-list properties as p3dDataGrid; they show only through the
    /// default style keyed by this type.
    /// </summary>
    [Description("Default ItemsControl with additional properties: NoItemsContent, NoItemsTemplate, ShowNoItemsContent")]
    public class p3dItemsControl : ItemsControl
    {
        #region Dependency properties

        public static readonly DependencyProperty NoItemsTemplateProperty =
            DependencyProperty.Register("NoItemsTemplate", typeof(DataTemplate), typeof(p3dItemsControl));

        public static readonly DependencyProperty NoItemsContentProperty =
            DependencyProperty.Register("NoItemsContent", typeof(Object), typeof(p3dItemsControl), new UIPropertyMetadata("No items"));

        #region Description
        [Description("Shows the NoItemsContent if set to true. Default=true")]
        #endregion
        public static readonly DependencyProperty ShowNoItemsContentProperty =
            DependencyProperty.Register("ShowNoItemsContent", typeof(Boolean), typeof(p3dItemsControl), new UIPropertyMetadata(true));

        #endregion

        #region Properties

        #region Description
        [Description("(optional) Template for NoItemsContent.")]
        #endregion
        public DataTemplate NoItemsTemplate
        {
            get { return (DataTemplate)GetValue(NoItemsTemplateProperty); }
            set { SetValue(NoItemsTemplateProperty, value); }
        }

        #region Description
        [Description("Object to display when there are no items in the ListView. Default='No Items'")]
        #endregion
        public Object NoItemsContent
        {
            get { return GetValue(NoItemsContentProperty); }
            set
            {
                if (value != this.NoItemsContent)
                {
                    SetValue(NoItemsContentProperty, value);
                }
            }
        }

        public Boolean ShowNoItemsContent
        {
            get { return (Boolean)GetValue(ShowNoItemsContentProperty); }
            set { SetValue(ShowNoItemsContentProperty, value); }
        }

        #endregion

        static p3dItemsControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(p3dItemsControl), new FrameworkPropertyMetadata(typeof(p3dItemsControl)));
        }
    }
    #endregion

    #region p3dListBox
    /// <summary>
    /// ListBox variant whose empty-list content is plain text, with a flag to turn its display on
    /// or off.
    /// </summary>
    [Description("Default ListBox with additional property: NoItemsText")]
    public class p3dListBox : ListBox
    {
        #region Dependency properties

        public static readonly DependencyProperty NoItemsTextProperty =
            DependencyProperty.Register("NoItemsText", typeof(string), typeof(p3dListBox), new UIPropertyMetadata("No items"));

        #region Description
        [Description("Shows the NoItemsText if set to true (if correctly set in template). Default=true")]
        #endregion
        public static readonly DependencyProperty ShowNoItemsTextProperty =
            DependencyProperty.Register("ShowNoItemsText", typeof(Boolean), typeof(p3dListBox), new UIPropertyMetadata(true));

        #endregion

        #region Properties

        #region Description
        [Description("Text to display when there are no items in the ListBox (if template is set to trigger upon HasItems=false)")]
        #endregion
        public string NoItemsText
        {
            get { return (string)GetValue(NoItemsTextProperty); }
            set
            {
                // string's != operator compares by value, so setting the same text again skips
                // SetValue.
                if (value != this.NoItemsText)
                {
                    SetValue(NoItemsTextProperty, value);
                }
            }
        }

        public Boolean ShowNoItemsText
        {
            get { return (Boolean)GetValue(ShowNoItemsTextProperty); }
            set { SetValue(ShowNoItemsTextProperty, value); }
        }

        #endregion

        static p3dListBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(p3dListBox), new FrameworkPropertyMetadata(typeof(p3dListBox)));
        }
    }
    #endregion

    #region p3dListView
    /// <summary>
    /// ListView with the same empty-list properties and defaults as p3dItemsControl.
    /// </summary>
    [Description("Default ListView with additional properties: NoItemsContent, NoItemsTemplate, ShowNoItemsContent")]
    public class p3dListView : ListView
    {
        #region Dependency properties

        public static readonly DependencyProperty NoItemsTemplateProperty =
            DependencyProperty.Register("NoItemsTemplate", typeof(DataTemplate), typeof(p3dListView));

        public static readonly DependencyProperty NoItemsContentProperty =
            DependencyProperty.Register("NoItemsContent", typeof(Object), typeof(p3dListView), new UIPropertyMetadata("No items"));

        #region Description
        [Description("Shows the NoItemsContent if set to true. Default=true")]
        #endregion
        public static readonly DependencyProperty ShowNoItemsContentProperty =
            DependencyProperty.Register("ShowNoItemsContent", typeof(Boolean), typeof(p3dListView), new UIPropertyMetadata(true));

        #endregion

        #region Properties

        #region Description
        [Description("(optional) Template for NoItemsContent.")]
        #endregion
        public DataTemplate NoItemsTemplate
        {
            get { return (DataTemplate)GetValue(NoItemsTemplateProperty); }
            set { SetValue(NoItemsTemplateProperty, value); }
        }

        #region Description
        [Description("Object to display when there are no items in the ListView. Default='No Items'")]
        #endregion
        public Object NoItemsContent
        {
            get { return GetValue(NoItemsContentProperty); }
            set
            {
                if (value != this.NoItemsContent)
                {
                    SetValue(NoItemsContentProperty, value);
                }
            }
        }

        public Boolean ShowNoItemsContent
        {
            get { return (Boolean)GetValue(ShowNoItemsContentProperty); }
            set { SetValue(ShowNoItemsContentProperty, value); }
        }

        #endregion

        static p3dListView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(p3dListView), new FrameworkPropertyMetadata(typeof(p3dListView)));
        }
    }
    #endregion

    #region p3dToolTip
    /// <summary>
    /// Tooltip control holding a title, a short description and an object-valued long description
    /// with an optional template; ToolTipInfo creates instances of it.
    /// </summary>
    [Description("Control to be placed inside toolTip. Contains title, shortdescription, longdescription, etc. ")]
    public class p3dToolTip : ToolTip
    {
        #region Dependency properties
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(String), typeof(p3dToolTip), new UIPropertyMetadata(""));

        public static readonly DependencyProperty ShortDescriptionProperty =
            DependencyProperty.Register("ShortDescription", typeof(String), typeof(p3dToolTip), new UIPropertyMetadata(""));

        /// <summary>
        /// Typed Object so that the long description can be any content, for example shown through
        /// LongDescriptionTemplate; its default is an empty string.
        /// </summary>
        public static readonly DependencyProperty LongDescriptionProperty =
            DependencyProperty.Register("LongDescription", typeof(Object), typeof(p3dToolTip), new UIPropertyMetadata(""));

        public static readonly DependencyProperty LongDescriptionTemplateProperty =
            DependencyProperty.Register("LongDescriptionTemplate", typeof(DataTemplate), typeof(p3dToolTip));
        #endregion

        #region Properties
        [Description("Title, always visible if present")]
        public String Title
        {
            get { return (String)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        [Description("Short Description, always visible (always present)")]
        public String ShortDescription
        {
            get { return (String)GetValue(ShortDescriptionProperty); }
            set { SetValue(ShortDescriptionProperty, value); }
        }

        [Description("Long Description, is shown after a delay if present")]
        public Object LongDescription
        {
            get { return (Object)GetValue(LongDescriptionProperty); }
            set { SetValue(LongDescriptionProperty, value); }
        }

        [Description("(optional) Template for LongDescription.")]
        public DataTemplate LongDescriptionTemplate
        {
            get { return (DataTemplate)GetValue(LongDescriptionTemplateProperty); }
            set { SetValue(LongDescriptionTemplateProperty, value); }
        }
        #endregion

        static p3dToolTip()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(p3dToolTip), new FrameworkPropertyMetadata(typeof(p3dToolTip)));
        }
    }
    #endregion

    #region ToolTipInfo
    /// <summary>
    /// Attached properties that let any Control declare tooltip text; setting ShortDescription is
    /// what triggers the creation of a p3dToolTip.
    /// </summary>
    [Description("ToolTip Info")]
    public static class ToolTipInfo
    {
        #region Dependency Properties
        /// <summary>
        /// Registered without metadata, so it defaults to false until ReportIsToolTipSet sets it.
        /// </summary>
        [Description("Returns true if the ToolTip is set. A ToolTip is considered as set when the shortdescription is set")]
        public static readonly DependencyProperty IsToolTipSetProperty =
        DependencyProperty.RegisterAttached("IsToolTipSet", typeof(bool), typeof(ToolTipInfo));

        [Description("")]
        public static readonly DependencyProperty TitleProperty =
        DependencyProperty.RegisterAttached("Title", typeof(string), typeof(ToolTipInfo), new PropertyMetadata((PropertyChangedCallback)null));

        /// <summary>
        /// Only this property has a change callback. Title and LongDescription alone never cause a
        /// tooltip to be built.
        /// </summary>
        [Description("")]
        public static readonly DependencyProperty ShortDescriptionProperty =
        DependencyProperty.RegisterAttached("ShortDescription", typeof(string), typeof(ToolTipInfo),
        new FrameworkPropertyMetadata(new PropertyChangedCallback(OnShortDescriptionChanged)));

        [Description("")]
        public static readonly DependencyProperty LongDescriptionProperty =
        DependencyProperty.RegisterAttached("LongDescription", typeof(object), typeof(ToolTipInfo), new PropertyMetadata((PropertyChangedCallback)null));
        #endregion

        #region Initialization
        /// <summary>
        /// Sets IsToolTipSet before subscribing, so later calls on the same control skip the block
        /// and Initialized is subscribed only once.
        /// </summary>
        public static void ReportIsToolTipSet(Control control)
        {
            if (!GetIsToolTipSet(control))
            {
                SetIsToolTipSet(control, true);
                // The tooltip is built only when Initialized fires after this subscription; if the
                // control has already been initialized, the handler is not called by that past
                // event.
                control.Initialized += new EventHandler(control_Initialized);
            }
        }

        /// <summary>
        /// Reads the three attached values at initialization time, so values set on the control
        /// before Initialized fires all reach the tooltip.
        /// </summary>
        private static void control_Initialized(object sender, EventArgs e)
        {
            Control control = sender as Control;
            if (control == null)
            {
                return;
            }

            string title = ToolTipInfo.GetTitle(control);
            string shortDescription = ToolTipInfo.GetShortDescription(control);
            object longDescription = ToolTipInfo.GetLongDescription(control);

            // A ToolTip already assigned to the control is kept and not replaced.
            if (GetIsToolTipSet(control) && control.ToolTip == null)
            {
                p3dToolTip toolTip = new p3dToolTip();
                // Null or empty title and short description are skipped, leaving the p3dToolTip
                // defaults of an empty string.
                if (title != null && title != "")
                {
                    toolTip.Title = title;
                }

                if (shortDescription != null && shortDescription != "")
                {
                    toolTip.ShortDescription = shortDescription;
                }

                if (longDescription != null)
                {
                    toolTip.LongDescription = longDescription;
                }

                control.ToolTip = toolTip;

                // The delays are in milliseconds: the tooltip opens after 0.75 s, stays up to 60 s
                // and also appears on a disabled control.
                ToolTipService.SetHasDropShadow(control, true);
                ToolTipService.SetInitialShowDelay(control, 750);
                ToolTipService.SetShowDuration(control, 60000);
                ToolTipService.SetShowOnDisabled(control, true);
            }
        }

        private static void SetIsToolTipSet(Control control, bool isToolTipSet)
        {
            if (control == null)
            {
                throw new ArgumentNullException("control");
            }

            control.SetValue(IsToolTipSetProperty, isToolTipSet);
        }

        public static bool GetIsToolTipSet(Control control)
        {
            if (control == null)
            {
                throw new ArgumentNullException("control");
            }

            // Convert.ToBoolean reads the stored value, which is false unless ReportIsToolTipSet
            // has set it.
            return Convert.ToBoolean(control.GetValue(IsToolTipSetProperty));
        }
        #endregion

        #region Title
        public static void SetTitle(Control control, string title)
        {
            if (control == null)
            {
                throw new ArgumentNullException("control");
            }

            control.SetValue(TitleProperty, title);
        }

        public static string GetTitle(Control control)
        {
            if (control == null)
            {
                throw new ArgumentNullException("control");
            }

            return control.GetValue(TitleProperty) as string;
        }
        #endregion

        #region ShortDescription
        public static void SetShortDescription(Control control, string shortDescription)
        {
            if (control == null)
            {
                throw new ArgumentNullException("control");
            }

            control.SetValue(ShortDescriptionProperty, shortDescription);
        }

        public static string GetShortDescription(Control control)
        {
            if (control == null)
            {
                throw new ArgumentNullException("control");
            }

            return control.GetValue(ShortDescriptionProperty) as string;
        }

        /// <summary>
        /// Runs whenever ShortDescription changes, including a change to null, and marks the
        /// control as having a tooltip.
        /// </summary>
        private static void OnShortDescriptionChanged(DependencyObject dependencyObject,
        DependencyPropertyChangedEventArgs e)
        {
            // The property must be set on a Control: for another DependencyObject the cast yields
            // null, and GetIsToolTipSet then throws ArgumentNullException.
            ReportIsToolTipSet(dependencyObject as Control);
        }
        #endregion

        #region LongDescription
        public static void SetLongDescription(Control control, object longDescription)
        {
            if (control == null)
            {
                throw new ArgumentNullException("control");
            }

            control.SetValue(LongDescriptionProperty, longDescription);
        }

        public static object GetLongDescription(Control control)
        {
            if (control == null)
            {
                throw new ArgumentNullException("control");
            }

            return control.GetValue(LongDescriptionProperty);
        }
        #endregion

    }

    #endregion

    #endregion

}
