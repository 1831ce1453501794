using GalaSoft.MvvmLight;

namespace Print3dManager
{
    /// <summary>
    /// ProductName, ProductVersion and ProductCopyright raise no change notification, so set them
    /// before the view binds.
    /// </summary>
    public sealed class AboutViewModel : ViewModelBase
    {
        #region Properties

        public string ProductName { get; set; }
        public string ProductVersion { get; set; }
        public string ProductCopyright { get; set; }

        #endregion
    }
}
