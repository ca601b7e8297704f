/*
 * Backs a checklist view: names set through CheckListItems become wrapped rows, and a row is
 * checked when its name matches an entry in Selections by Util.SameString. Setting either
 * Selections or WrappedItems re-applies the checks, so the two can be assigned in either order.
 * The OK and Cancel commands forward to the DoProceed and DoCancel events, and GetSelections reads
 * the checked names back.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using BrameBex.ViewModels;
using System.Collections.ObjectModel;
using System.Linq;
using System.Collections.Generic;
using BrameBex.Events;

namespace BrameBex.Controls
{
    public class CheckListViewModel : ViewModelBase
    {
        #region Properties

        /// <summary>
        /// Starts as an empty collection, so GetSelections returns an empty array before any items
        /// are set.
        /// </summary>
        ObservableCollection<WrappedListItem<ItemModel>> _wrappedItems = new ObservableCollection<WrappedListItem<ItemModel>>();

        /// <summary>
        /// Write-only; a null assignment is ignored and the current rows stay. Duplicate names
        /// become separate rows.
        /// </summary>
        public string[] CheckListItems
        {
            set
            {
                if(value != null) {
					List<ItemModel> newValues =
						value.Select<string, ItemModel>((String itemName) => { return new ItemModel { Name = itemName }; }).ToList();
					// Assigning through the property re-runs SetCheckedItems and raises the
					// WrappedItems change notification.
					WrappedItems = new ObservableCollection<WrappedListItem<ItemModel>>(
						newValues.Select<ItemModel, WrappedListItem<ItemModel>>((item) => { return new WrappedListItem<ItemModel> { Item = item, IsChecked = FoundInSelections(item) }; })
					);
                }
            }
        }

        string[] _selections;
        /// <summary>
        /// Raises no change notification; it only re-checks existing rows. With rows A and B,
        /// setting ["A"] checks A and unchecks B, and setting null unchecks every row.
        /// </summary>
        public string[] Selections
        {
			get { return _selections; }
			set { _selections = value; 
			    SetCheckedItems();
			}
        }

		public ObservableCollection<WrappedListItem<ItemModel>> WrappedItems
		{
            get { return _wrappedItems; }
			set
			{
				_wrappedItems = value;
                SetCheckedItems();
				OnPropertyChanged("WrappedItems");
            }

        }

        string _title;
        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                OnPropertyChanged("Title");
            }
        }

        Command _cancelCommand;
        public Command CancelCommand
        {
            get { return _cancelCommand; }
            set
            {
                _cancelCommand = value;
                OnPropertyChanged("CancelCommand");
            }
        }

        Command _okCommand;
        public Command OKCommand
        {
            get { return _okCommand; }
            set
            {
                _okCommand = value;
                OnPropertyChanged("OKCommand");
            }
        }

        int _checkListRowHeight;
        public int CheckListRowHeight
        {
            get { return _checkListRowHeight; }
            set
            {
				_checkListRowHeight = value;
				OnPropertyChanged("CheckListRowHeight");
            }
        }

        #endregion

        public CheckListViewModel()
        {
            CancelCommand = new Command(() =>
            {
                EventUtils.RaiseIfNotNull(DoCancel);
            });

            OKCommand = new Command(() =>
            {
                EventUtils.RaiseIfNotNull(DoProceed);
            });
        }

        public string[] GetSelections()
        {
            // Returns checked names in row order, not in Selections order.
            return WrappedItems.Where((item) => { return item.IsChecked; }).Select((i) => i.Item.Name).ToArray();
        }

        bool FoundInSelections(ItemModel wrappedItem)
        {
            // False whenever Selections is null.
            return Selections != null && Selections.Any((s) => Util.SameString(s, wrappedItem.Name));
        }

        void SetCheckedItems()
        {
            // A null or empty collection leaves nothing to update.
            if(WrappedItems != null && WrappedItems.Any())
            {
                foreach (var item in WrappedItems)
                {
                    item.IsChecked = FoundInSelections(item.Item);
                }
            }
        }

        public event EventUtils.NoParamsEventDelegate DoCancel;
        public event EventUtils.NoParamsEventDelegate DoProceed;


    }
}
