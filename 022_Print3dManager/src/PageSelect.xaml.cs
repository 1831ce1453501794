using System.Windows;
using System.Windows.Controls;
using Zendeno;
using Zendeno.ControlLibrary;

namespace Print3dManager {
    public partial class PageSelect : Page {
        public PageSelect()
        {
            InitializeComponent();
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var viewModel = (PageSelectViewModel)DataContext;
            foreach (NewPrinterViewModelBase printer in e.RemovedItems)
                viewModel.SelectedPrinters.Remove(printer);
            foreach (NewPrinterViewModelBase printer in e.AddedItems)
                viewModel.SelectedPrinters.Add(printer);
        }
    }
}
