namespace Bootstrapper
{
    /// <summary>
    /// Interaction logic for ObjectsInUseWindow.xaml: the files or printers in use and the choices about them.
    /// </summary>
    public partial class ObjectsInUseWindow
    {
        public ObjectsInUseWindow()
        {
            InitializeComponent();
        }
    }
}
