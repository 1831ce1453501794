/*
 * Gives view models three ways to raise PropertyChanged through OnPropertyChanged: by a property
 * lambda, by caller member name, or for every public property at once, the last also refreshing
 * command availability.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace Bootstrapper
{
    public abstract class ViewModelBase : PropertyNotifyBase
    {
        /// <summary>
        /// Reads the name from a lambda such as () =&gt; ExitTitle, giving ExitTitle; a body that
        /// is not a member access, or a member that is a field, throws ArgumentException.
        /// </summary>
        private static string GetPropertyName<T>(Expression<Func<T>> propertyExpression)
        {
            if (propertyExpression == null)
                throw new ArgumentNullException("propertyExpression");

            MemberExpression memberExpression = propertyExpression.Body as MemberExpression;
            if (memberExpression == null)
                throw new ArgumentException("Invalid argument.", "propertyExpression");

            PropertyInfo propertyInfo = memberExpression.Member as PropertyInfo;
            if (propertyInfo == null)
                throw new ArgumentException("Argument is not a property.", "propertyExpression");

            return propertyInfo.Name;
        }

        protected virtual void RaisePropertyChanged<T>(Expression<Func<T>> propertyExpression) => OnPropertyChanged(GetPropertyName(propertyExpression));

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null) => OnPropertyChanged(propertyName);

        protected void RaisePropertiesChanged()
        {
            foreach (var property in GetType().GetProperties())
                OnPropertyChanged(property.Name);

            // Makes WPF re-query CanExecute, which reaches every RelayCommand since their
            // CanExecuteChanged hooks CommandManager.RequerySuggested.
            CommandManager.InvalidateRequerySuggested();
        }
    }
}
