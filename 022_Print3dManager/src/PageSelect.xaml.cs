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
            // Next swaps the DataContext before the next page shows: this list empties then, with no selection to keep.
            if (!(DataContext is PageSelectViewModel viewModel))
                return;
            // Removals are applied before additions, so a printer in both lists stays selected.
            // Items must be NewPrinterViewModelBase or the cast throws.
            foreach (NewPrinterViewModelBase printer in e.RemovedItems)
                viewModel.SelectedPrinters.Remove(printer);
            foreach (NewPrinterViewModelBase printer in e.AddedItems)
                viewModel.SelectedPrinters.Add(printer);
        }
    }
}
