/*
 * An observable collection that also reports property changes of its items: it subscribes to each
 * item as it is added, unsubscribes as it is removed, and turns an item's PropertyChanged into a
 * Replace notification at that item's index so list bindings refresh.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Bootstrapper.ViewModel
{
    public class ObservableCollectionAndItems<T> : ObservableCollection<T> where T : INotifyPropertyChanged
    {
        public ObservableCollectionAndItems() => base.CollectionChanged += CollectionChanged;

        private void CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (var item in e.NewItems)
                    ((INotifyPropertyChanged)item).PropertyChanged += ItemPropertyChanged;
            }

            if (e.OldItems != null)
            {
                foreach (var item in e.OldItems)
                    ((INotifyPropertyChanged)item).PropertyChanged -= ItemPropertyChanged;
            }
        }

        private void ItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var item = (T)sender;
            var index = IndexOf(item);
            // The Replace event comes back through CollectionChanged with the item as both new and
            // old, which adds then removes one handler and leaves exactly one subscription.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, item, item, index));
        }

        protected override void ClearItems()
        {
            // Needed because Clear raises a Reset whose OldItems is null, so CollectionChanged
            // would not unsubscribe.
            foreach (var item in this)
                item.PropertyChanged -= ItemPropertyChanged;
            base.ClearItems();
        }
    }
}
