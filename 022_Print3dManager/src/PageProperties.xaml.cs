/*
 * Code-behind for the printer properties page; it only loads the XAML.
 */
using System.Windows;
using System.Windows.Controls;
using Zendeno;

namespace Print3dManager {
    public partial class PageProperties : Page {
        public PageProperties()
        {
            InitializeComponent();
        }
    }
}
