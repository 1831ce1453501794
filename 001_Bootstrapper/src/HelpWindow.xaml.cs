namespace Bootstrapper
{
    /// <summary>
    /// Interaction logic for HelpWindow.xaml: the command line options.
    /// </summary>
    public partial class HelpWindow
    {
        public HelpWindow()
        {
            InitializeComponent();
        }
    }
}
