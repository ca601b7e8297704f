/*
 * View model for one selectable list entry, holding a name and a selection flag. Its tap command
 * flips the flag, then raises SelectionChanged with the item itself as both sender and argument,
 * so a parent can track selections. Each setter raises PropertyChanged even when the value is
 * unchanged.
 */
using System;
using Xamarin.Forms;

namespace BrameBex.ViewModels
{
    public class SelectableItemViewModel : ViewModelBase
    {
        string _itemName;
        bool _itemSelected;
        Command _itemTappedCommand;

        public event EventHandler<SelectableItemViewModel> SelectionChanged;

        public SelectableItemViewModel()
        {
            ItemTappedCommand = new Command(() =>
            {
                // The flag is toggled before the event fires, so handlers already see the new
                // selection state.
                ItemSelected = !ItemSelected;
                SelectionChanged?.Invoke(this, this);
            });
        }

        public Command ItemTappedCommand
        {
            get { return _itemTappedCommand; }
            set
            {
                _itemTappedCommand = value;
                OnPropertyChanged(nameof(ItemTappedCommand));
            }
        }

        public string ItemName
        {
            get { return _itemName; }
            set
            {
                _itemName = value;
                OnPropertyChanged(nameof(ItemName));
                
            }
        }

        public bool ItemSelected
        {
            get { return _itemSelected; }
            set
            {
                _itemSelected = value;
                OnPropertyChanged(nameof(ItemSelected));
            }
        }
    }
}
