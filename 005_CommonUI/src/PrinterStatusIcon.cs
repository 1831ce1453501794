/*
 * A WPF control whose PrinterStatus dependency property drives its look, which comes from a style
 * keyed by the control's own type.
 */
using System.Windows;
using System.Windows.Controls;
using Zendeno;

namespace CommonUI
{
    public sealed class PrinterStatusIcon : Control
    {
        static PrinterStatusIcon()
        {
            PrinterStatusProperty = DependencyProperty.Register(
                "PrinterStatus",
                typeof(DeviceStatus),
                typeof(PrinterStatusIcon),
                new UIPropertyMetadata(null)
            );

            // Makes WPF look up the default theme style for this type rather than for Control.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PrinterStatusIcon), new FrameworkPropertyMetadata(typeof(PrinterStatusIcon)));
        }

        public DeviceStatus PrinterStatus
        {
            get { return (DeviceStatus)GetValue(PrinterStatusProperty); }
            set { SetValue(PrinterStatusProperty, value); }
        }

        public static readonly DependencyProperty PrinterStatusProperty;
    }
}
