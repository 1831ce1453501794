using System.Collections.Specialized;
using GalaSoft.MvvmLight;

namespace Print3dMonitor
{
    /// <summary>
    ///   A job list of the main window that tells the view about its added and removed jobs.
    /// </summary>
    public abstract class JobCollectionViewModelBase : ViewModelBase, INotifyCollectionChanged
    {
        /// <inheritdoc />
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        protected void RaiseCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            CollectionChanged?.Invoke(this, e);
        }
    }
}
