/*
 * Ties a PrinterListViewModel set as DataContext to the window's lifetime: one refresh on first
 * load, disposal on closing, and errors shown as message boxes.
 */
using System.Windows;
using Nordeno.Threading;
using Zendeno;
using Print3dViewModel;
using Xceed.Wpf.Toolkit;

namespace CommonUI
{
    public partial class PrinterListWindow : Window
    {
        public PrinterListWindow()
        {
            InitializeComponent();

            DataContextChanged += OnDataContextChanged;
        }

        /// <summary>
        /// Any other DataContext is ignored. Errors show the base exception's message, with the
        /// window title as caption.
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var viewModel = e.NewValue as PrinterListViewModel;
            if (viewModel == null)
                return;

            this.ExecuteOnLoadedOnce(() => viewModel.Refresh.Execute(null));

            Closing += (d, f) => viewModel.Dispose();
            viewModel.Error += ex =>
            {
                Xceed.Wpf.Toolkit.MessageBox.Show(this, TaskHelper.GetBaseException(ex).Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
            };
        }
    }
}
