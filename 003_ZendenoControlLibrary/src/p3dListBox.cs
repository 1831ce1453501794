/*
 * A ListBox subclass that adds a placeholder string and a show flag for an empty list. Both are
 * plain dependency properties and take effect only if the control's template reads them. The
 * static constructor makes that template come from a style keyed to p3dListBox.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Zendeno.ControlLibrary
{
    [Description("Default ListBox with additional property: NoItemsText")]
    public class p3dListBox : ListBox
    {
        [Description("Text to display when there are no items in the ListBox (if template is set to trigger upon HasItems=false)")]
        public string NoItemsText {
            get => (string)GetValue(NoItemsTextProperty);
            set
            {
                // Both operands are strings, so this is value equality. Setting the same text
                // again skips SetValue entirely.
                if (value != NoItemsText)
                {
                    SetValue(NoItemsTextProperty, value);
                }
            }
        }
        /// <summary>
        /// Falls back to "No items" when nothing is assigned.
        /// </summary>
        public static readonly DependencyProperty NoItemsTextProperty =
            DependencyProperty.Register("NoItemsText", typeof(string), typeof(p3dListBox)
                , new UIPropertyMetadata("No items")
            );


        /// <summary>
        /// Defaults to true through its metadata.
        /// </summary>
        public bool ShowNoItemsText { get => (bool)GetValue(ShowNoItemsTextProperty); set => SetValue(ShowNoItemsTextProperty, value); }
        [Description("Shows the NoItemsText if set to true (if correctly set in template). Default=true")]
        public static readonly DependencyProperty ShowNoItemsTextProperty =
            DependencyProperty.Register("ShowNoItemsText", typeof(bool), typeof(p3dListBox), new UIPropertyMetadata(true));

        /// <summary>
        /// Directs default style lookup to a style keyed by p3dListBox instead of the ListBox
        /// style.
        /// </summary>
        static p3dListBox()
        {
            // Hook in our new style as the default style for this class
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(p3dListBox), new FrameworkPropertyMetadata(typeof(p3dListBox)));
        }
    }
}
