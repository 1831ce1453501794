/*
 * A ToolTip subclass holding four dependency properties for structured tooltip content: a title
 * and a short description as strings, a long description of any type, and an optional template for
 * the long description. The class only stores values. The static constructor points WPF at a style
 * keyed by p3dToolTip, and that style decides how and when each part appears. Title, short
 * description and long description default to empty strings, and the template defaults to null.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Zendeno.ControlLibrary
{
    [Description("Control to be placed inside toolTip. Contains title, shortdescription, longdescription, etc. ")]
    public class p3dToolTip : ToolTip
    {
        static p3dToolTip()
        {
            // Without this override the ToolTip style would be used, and these properties would
            // have nothing that reads them.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(p3dToolTip), new FrameworkPropertyMetadata(typeof(p3dToolTip)));
        }

        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(p3dToolTip), new UIPropertyMetadata(string.Empty));
        public static readonly DependencyProperty ShortDescriptionProperty = DependencyProperty.Register("ShortDescription", typeof(string), typeof(p3dToolTip), new UIPropertyMetadata(string.Empty));
        /// <summary>
        /// Typed object, so any content can be passed and rendered through LongDescriptionTemplate.
        /// The default is still an empty string, not null.
        /// </summary>
        public static readonly DependencyProperty LongDescriptionProperty = DependencyProperty.Register("LongDescription", typeof(object), typeof(p3dToolTip), new UIPropertyMetadata(string.Empty));
        /// <summary>
        /// No metadata is given, so the template is null unless assigned.
        /// </summary>
        public static readonly DependencyProperty LongDescriptionTemplateProperty = DependencyProperty.Register("LongDescriptionTemplate", typeof(DataTemplate), typeof(p3dToolTip));



        [Description("Title, always visible if present")]
        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        [Description("Short Description, always visible (always present)")]
        public string ShortDescription
        {
            get => (string)GetValue(ShortDescriptionProperty);
            set => SetValue(ShortDescriptionProperty, value);
        }

        [Description("Long Description, is shown after a delay if present")]
        public object LongDescription
        {
            get => GetValue(LongDescriptionProperty);
            set => SetValue(LongDescriptionProperty, value);
        }

        [Description("(optional) Template for LongDescription.")]
        public DataTemplate LongDescriptionTemplate
        {
            get => (DataTemplate)GetValue(LongDescriptionTemplateProperty);
            set => SetValue(LongDescriptionTemplateProperty, value);
        }
    }
}
