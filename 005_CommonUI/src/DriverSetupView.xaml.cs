/*
 * Backs a WPF view with one bindable flag, AllowConfigureDriver, stored as a dependency property
 * so that bindings and styles can set it.
 */
using System.Windows;

namespace CommonUI
{
    /// <summary>
    /// Interaction logic for DriverSetupView.xaml
    /// </summary>
    public partial class DriverSetupView
    {
        /// <summary>
        /// The registered name must match the wrapper property below; until a value is set, the
        /// flag reads true.
        /// </summary>
        public static readonly DependencyProperty AllowConfigureDriverProperty =
            DependencyProperty.Register("AllowConfigureDriver", typeof( bool ), typeof( DriverSetupView ), new PropertyMetadata( true ) );

        public DriverSetupView()
        {
            InitializeComponent();
        }

        public bool AllowConfigureDriver
        {
            get => ( bool ) GetValue( AllowConfigureDriverProperty );
            set => SetValue( AllowConfigureDriverProperty, value );
        }
    }
}
