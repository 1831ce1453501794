/*
 * A button with a bindable Icon image shown before its content, drawn by a default style keyed to
 * its own type.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Zendeno.ControlLibrary
{
    [Description("Button showing an icon before its content")]
    public class IconButton : Button
    {
        [Description("(optional) Icon shown before the content")]
        public ImageSource Icon
        {
            get => (ImageSource)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }
        /// <summary>
        /// Registered with no default value, so Icon is null until it is set.
        /// </summary>
        public static readonly DependencyProperty IconProperty =
            DependencyProperty.Register("Icon", typeof(ImageSource), typeof(IconButton));

        /// <summary>
        /// Without this override the control would take Button's default style, which shows no
        /// icon.
        /// </summary>
        static IconButton()
        {
            // Hook in our new style as the default style for this class
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IconButton), new FrameworkPropertyMetadata(typeof(IconButton)));
        }
    }
}
