// Stand-in for GalaSoft.MvvmLight (MvvmLightLibs, which NuGet does not serve): a small replacement written from its callers.
namespace GalaSoft.MvvmLight
{
    /// <summary>
    /// Base of the view models: an observable object that its window cleans up when it closes.
    /// </summary>
    public abstract class ViewModelBase : ObservableObject
    {
        /// <summary>
        /// Releases what the view model holds (event subscriptions, timers...); derived view models override it and call the base.
        /// </summary>
        public virtual void Cleanup()
        {
        }
    }
}
