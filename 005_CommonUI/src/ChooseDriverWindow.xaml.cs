using System.Windows;

namespace CommonUI
{
    /// <summary>
    /// Lets the user choose a driver for a queue among the suitable ones (<see cref="ChooseDriverViewModel"/>).
    /// </summary>
    public partial class ChooseDriverWindow : Window
    {
        public ChooseDriverWindow()
        {
            InitializeComponent();
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            DialogResult = ((ChooseDriverViewModel)DataContext).ChosenDriver != null;
        }
    }
}
