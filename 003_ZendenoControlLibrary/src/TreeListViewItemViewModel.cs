/*
 * Base view model for the rows of a tree: each item holds its children and a link back to its
 * parent, which is set when the item is added through AddChild.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Zendeno.ControlLibrary
{
    [Description("View model of an item of a TreeListView: its parent and its children")]
    public abstract class TreeListViewItemViewModel : INotifyPropertyChanged
    {
        private readonly ObservableCollection<TreeListViewItemViewModel> _children = new ObservableCollection<TreeListViewItemViewModel>();

        public event PropertyChangedEventHandler PropertyChanged;

        public TreeListViewItemViewModel Parent { get; private set; }

        public IEnumerable<TreeListViewItemViewModel> Children => _children;

        public void AddChild(TreeListViewItemViewModel child)
        {
            // Parent is set only here, so an item added to two parents keeps the last one as
            // Parent while it is listed under both.
            child.Parent = this;
            _children.Add(child);
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
