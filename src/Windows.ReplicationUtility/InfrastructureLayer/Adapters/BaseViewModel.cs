/*
 * Base for view models that raise PropertyChanged, either from a property name string or from a
 * lambda whose member name is extracted and passed on.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace Windows.ReplicationUtility.InfrastructureLayer.Adapters
{
    public abstract class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(String propertyName)
        {
            // Copying the delegate first means an unsubscribe between the null check and the call
            // cannot leave a null handler.
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// For example, OnPropertyChanged(() =&gt; Title) raises the event with "Title".
        /// </summary>
        protected void OnPropertyChanged<T>(Expression<Func<T>> action)
        {
            OnPropertyChanged(GetPropertyName(action));
        }

        public static string GetPropertyName<T>(Expression<Func<T>> action)
        {
            // The lambda must be a plain member access such as () => Name, otherwise the cast
            // throws.
            var expression = (MemberExpression)action.Body;
            return expression.Member.Name;
        }
    }
}
