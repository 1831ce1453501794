/*
 * An ItemsControl subclass that adds three dependency properties for what to show when the list is
 * empty: a placeholder object, an optional DataTemplate for it, and a flag that turns it on. The
 * class only stores these values and draws nothing itself. Its static constructor redirects the
 * default style lookup to a style keyed by p3dItemsControl, so that style is what reads the
 * properties.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Zendeno.ControlLibrary
{
    [Description("Default ItemsControl with additional properties: NoItemsContent, NoItemsTemplate, ShowNoItemsContent")]
    public class p3dItemsControl : ItemsControl
    {
        [Description("(optional) Template for NoItemsContent.")]
        public DataTemplate NoItemsTemplate
        {
            get => (DataTemplate)GetValue(NoItemsTemplateProperty);
            set => SetValue(NoItemsTemplateProperty, value);
        }
        public static readonly DependencyProperty NoItemsTemplateProperty =
            DependencyProperty.Register("NoItemsTemplate", typeof(DataTemplate), typeof(p3dItemsControl)
            );

        [Description("Object to display when there are no items in the ListView. Default='No Items'")]
        public object NoItemsContent
        {
            get => GetValue(NoItemsContentProperty);
            set
            {
                // The operands are typed object, so this compares references. A different instance
                // holding equal content, such as a separately built string, still reaches
                // SetValue.
                if (value != NoItemsContent)
                {
                    SetValue(NoItemsContentProperty, value);
                }
            }
        }
        public static readonly DependencyProperty NoItemsContentProperty =
            DependencyProperty.Register("NoItemsContent", typeof(object), typeof(p3dItemsControl)
                , new UIPropertyMetadata("No items")
            );


        /// <summary>
        /// Defaults to true through the metadata below.
        /// </summary>
        public bool ShowNoItemsContent { get => (bool)GetValue(ShowNoItemsContentProperty); set => SetValue(ShowNoItemsContentProperty, value); }
        [Description("Shows the NoItemsContent if set to true. Default=true")]
        public static readonly DependencyProperty ShowNoItemsContentProperty =
            DependencyProperty.Register("ShowNoItemsContent", typeof(bool), typeof(p3dItemsControl), new UIPropertyMetadata(true));

        /// <summary>
        /// Without this override WPF would look up the ItemsControl style. With it, the lookup uses
        /// a style keyed by this exact type.
        /// </summary>
        static p3dItemsControl()
        {
            // Hook in our new style as the default style for this class
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(p3dItemsControl), new FrameworkPropertyMetadata(typeof(p3dItemsControl)));
        }

    }
}
