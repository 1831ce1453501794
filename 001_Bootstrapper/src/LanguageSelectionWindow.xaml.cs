namespace Bootstrapper
{
    /// <summary>
    /// Interaction logic for LanguageSelectionWindow.xaml: chooses the language of the setup.
    /// </summary>
    public partial class LanguageSelectionWindow
    {
        public LanguageSelectionWindow()
        {
            InitializeComponent();
        }
    }
}
