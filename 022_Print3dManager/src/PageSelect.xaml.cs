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
    }
}
