/*
 * Turns a list of names into tickable list items and ticks the items whose names appear in
 * Selections. Setting either ListItems or Selections reapplies all ticks, so the order in which
 * the two are set does not matter.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using BrameBex.ViewModels;

namespace BrameBex.Controls
{
    /// <summary>
    /// Items are built from plain strings, and each item's tick follows Selections by name, as in
    /// CheckListViewModel.
    /// </summary>
    public class MultiSelectListViewModel : ViewModelBase
    {
        string[] _listItems;
        public string[] ListItems
        {
            get { return _listItems; }
            set
            {
                _listItems = value;
                // A null list leaves the existing items as they are.
                if (value != null)
                {
                    // This goes through the WrappedItems setter, which ticks the new items from
                    // the current Selections and notifies the view.
                    WrappedItems = new ObservableCollection<WrappedMultiSelectListItem<MultiSelectItemModel>>(
                        value.Select((itemName) => new WrappedMultiSelectListItem<MultiSelectItemModel> { Item = new MultiSelectItemModel { Name = itemName } })
                    );
                }
            }
        }

        List<string> _selections;
        public List<string> Selections
        {
            get { return _selections; }
            set
            {
                _selections = value;
                // Only a new list reticks; changing the items of the same List object does not.
                // This setter raises no PropertyChanged; views see the change through each item's
                // IsChecked notification.
                SetCheckedItems();
            }
        }

        ObservableCollection<WrappedMultiSelectListItem<MultiSelectItemModel>> _wrappedItems = new ObservableCollection<WrappedMultiSelectListItem<MultiSelectItemModel>>();
        public ObservableCollection<WrappedMultiSelectListItem<MultiSelectItemModel>> WrappedItems
        {
            get { return _wrappedItems; }
            set
            {
                _wrappedItems = value;
                SetCheckedItems();
                OnPropertyChanged("WrappedItems");
            }
        }

        void SetCheckedItems()
        {
            foreach (var item in WrappedItems)
            {
                // Compared trimmed and case-insensitively, so " Apple" ticks "apple". A null
                // Selections unticks every item.
                item.IsChecked = Selections != null && Selections.Any((s) => Util.SameString(s, item.Item.Name));
            }
        }
    }

    public class WrappedMultiSelectListItem<T> : WrappedListItem<T>
    {
    }

    public class MultiSelectItemModel : ItemModel
    {
    }
}
