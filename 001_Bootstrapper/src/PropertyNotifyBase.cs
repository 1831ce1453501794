using System.ComponentModel;

namespace Bootstrapper
{
    /// <summary>
    /// Base of the bindable objects: raises <see cref="PropertyChanged"/>.
    /// </summary>
    public abstract class PropertyNotifyBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
