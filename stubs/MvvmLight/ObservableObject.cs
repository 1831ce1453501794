// Stand-in for GalaSoft.MvvmLight (MvvmLightLibs, which NuGet does not serve): a small replacement written from its callers.
using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace GalaSoft.MvvmLight
{
    /// <summary>
    /// Base of the objects that notify the view of their property changes.
    /// </summary>
    public class ObservableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The handlers of <see cref="PropertyChanged"/>, for helpers that raise it for each property.
        /// </summary>
        protected PropertyChangedEventHandler PropertyChangedHandler => PropertyChanged;

        /// <summary>
        /// Raises <see cref="PropertyChanged"/> for the named property (helpers raise it for other objects too).
        /// </summary>
        public void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raises <see cref="PropertyChanged"/> for the property that <paramref name="propertyExpression"/> reads, e.g. () => Busy.
        /// </summary>
        protected void RaisePropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            RaisePropertyChanged(((MemberExpression)propertyExpression.Body).Member.Name);
        }
    }
}
