/*
 * Extends an observable collection so that a property change on any item is re-raised as a
 * collection Replace of that item at its index. Bindings that only watch the collection then
 * refresh the item.
 */
using System;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Print3dViewModel
{
  public class ObservableCollectionAndItems<T> : ObservableCollection<T> where T : INotifyPropertyChanged
  {
    public ObservableCollectionAndItems() : base()
    {
    }

    protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
    {
      base.OnCollectionChanged(e);
      if (e.NewItems != null)
      {
        foreach (INotifyPropertyChanged item in e.NewItems)
          item.PropertyChanged += ItemPropertyChanged;
      }
      if (e.OldItems != null)
      {
        foreach (INotifyPropertyChanged item in e.OldItems)
          item.PropertyChanged -= ItemPropertyChanged;
      }
    }

    /// <summary>
    /// A Clear raises Reset, which carries no OldItems, so the handlers must be removed here before
    /// the base class empties the list.
    /// </summary>
    protected override void ClearItems()
    {
      foreach (INotifyPropertyChanged item in this)
        item.PropertyChanged -= ItemPropertyChanged;
      base.ClearItems();
    }

    /// <summary>
    /// The raised Replace passes back through OnCollectionChanged with the item in both NewItems
    /// and OldItems, so it gains one handler and loses one and still has exactly one. IndexOf gives
    /// the first position if the item is listed twice.
    /// </summary>
    private void ItemPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      var typedSender = (T)sender;
      var index = this.IndexOf(typedSender);
      OnCollectionChanged(
        new NotifyCollectionChangedEventArgs(
          NotifyCollectionChangedAction.Replace,
          typedSender,
          typedSender,
          index));
    }
  }
}
