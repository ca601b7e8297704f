using BrameBex.ViewModels;

namespace BrameBex.Controls
{
    /// <summary>
    /// A list item with a tick that tells its view when it changes.
    /// </summary>
    public class WrappedListItem<T> : ViewModelBase
    {
        T _item;
        public T Item
        {
            get { return _item; }
            set
            {
                _item = value;
                OnPropertyChanged("Item");
            }
        }

        bool _isChecked;
        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                _isChecked = value;
                OnPropertyChanged("IsChecked");
            }
        }
    }

    public class ItemModel
    {
        public string Name { get; set; }
    }
}
