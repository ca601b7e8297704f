/*
 * Base class for view models that implements INotifyPropertyChanged. OnPropertyChanged picks up
 * the calling property's name automatically. RaisePropertyChanged instead takes a lambda such as
 * () => ItemName and forwards the accessed member's name.
 */
using System;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.ComponentModel;

namespace BrameBex.ViewModels
{
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged implementation

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void RaisePropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            var memberExpression = propertyExpression.Body as MemberExpression;
            // A lambda whose body is not a member access, such as () => 1 or a method call, is
            // rejected here.
            if (memberExpression == null)
            {         
                throw new ArgumentException("Expression must be a MemberExpression.", nameof(propertyExpression));
            }
            OnPropertyChanged(memberExpression.Member.Name);
        }

        #endregion
    }
}
