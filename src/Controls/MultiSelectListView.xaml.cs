/*
 * Extends ListView into a multi-select list whose rows come from a MultiSelectListViewModel.
 * ItemsSource is bound to the view model's WrappedItems, and changes to ListItems and Selections
 * are forwarded into that view model. Tapping a row toggles its IsChecked and then clears the list
 * selection.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace BrameBex.Controls {
	public partial class MultiSelectListView : ListView {
        /// <summary>
        /// Has no declared default, so it starts null. Selections is TwoWay, so a binding on it can
        /// also receive values that are set on the control.
        /// </summary>
        public static readonly BindableProperty ListItemsProperty = BindableProperty.Create(nameof(ListItems),
                                                                                            typeof(string[]),
                                                                                            typeof(MultiSelectListView),
                                                                                            defaultBindingMode: BindingMode.OneWay,
                                                                                            propertyChanged: OnListItemsChanged
                                                                                            );
        public static readonly BindableProperty SelectionsProperty = BindableProperty.Create(nameof(Selections),
                                                                                             typeof(List<string>),
                                                                                             typeof(MultiSelectListView),
                                                                                             defaultBindingMode: BindingMode.TwoWay,
                                                                                             propertyChanged: OnSelectionsChanged
                                                                                             );
        /// <summary>
        /// Backs ListViewModel; the ItemsSource binding keeps the instance that the constructor
        /// creates.
        /// </summary>
        private MultiSelectListViewModel _multiSelectListViewModel;

        /// <summary>
        /// The rows are bound to the view model as their source, so the control keeps the
        /// BindingContext of the page that uses it. ListItems and Selections still hold their
        /// defaults here (null, since neither property declares one).
        /// </summary>
        public MultiSelectListView() {
            // Initialize view model
            ListViewModel = new MultiSelectListViewModel { ListItems = ListItems, Selections = Selections };
            // The binding names an explicit source, so it works whatever the BindingContext is. It
            // stays on this instance even if ListViewModel is replaced later, while the change
            // handlers forward to whichever instance is current.
            SetBinding(ItemsSourceProperty, new Binding(nameof(ListViewModel.WrappedItems), source: ListViewModel));
            InitializeComponent();
		}

        #region Public Properties
        /// <summary>
        /// The setter also raises PropertyChanged under the CLR name. XAML bindings write the
        /// bindable property directly, so they skip this setter.
        /// </summary>
        public string[] ListItems {
            get { return (string[])GetValue(ListItemsProperty); }
            set {
                SetValue(ListItemsProperty, value);
                OnPropertyChanged();
            }
        }

        public List<string> Selections {
            get { return (List<string>)GetValue(SelectionsProperty); }
            set {
                SetValue(SelectionsProperty, value);
                OnPropertyChanged();
            }
        }

        public MultiSelectListViewModel ListViewModel {
            get { return _multiSelectListViewModel; }
            set {
                _multiSelectListViewModel = value;
                OnPropertyChanged();
            }
        }
        #endregion Public Properties

        #region Private Methods
        #region Event Handlers
        /// <summary>
        /// Same toggle as in CheckList, for MultiSelectItemModel rows. Clearing SelectedItem raises
        /// the event again with null, which the first guard drops.
        /// </summary>
        private void OnItemSelected(object sender, SelectedItemChangedEventArgs e) {
            // don't do anything if we just de-selected the row or we don't have a view model yet
            if (e.SelectedItem == null || ListViewModel == null) return;

            // cast item and sender to something useful
            ListView listView = sender as ListView;
            WrappedMultiSelectListItem<MultiSelectItemModel> selectedCheckListItem = e.SelectedItem as WrappedMultiSelectListItem<MultiSelectItemModel>;
            if (listView != null && selectedCheckListItem != null) {
                // mark selected item as checked/unchecked
                selectedCheckListItem.IsChecked = !selectedCheckListItem.IsChecked;
                // deselect the item
                listView.SelectedItem = null;
            }
        }
        #endregion Event Handlers
        #endregion Private Methods
        #region Property Change Event Handling
        /// <summary>
        /// Null or non-array values are ignored, so the view model keeps its current items.
        /// </summary>
        private static void OnListItemsChanged(BindableObject bindable,
                                               object oldValue,
                                               object newValue) {
            MultiSelectListView multiSelectListView = bindable as MultiSelectListView;
            string[] newArrayValue = newValue as string[];
            if (multiSelectListView?.ListViewModel != null && newArrayValue != null) {
                multiSelectListView.ListViewModel.ListItems = newArrayValue;
            }
        }

        /// <summary>
        /// A null list is ignored, so setting Selections to null leaves the view model's previous
        /// selections in place.
        /// </summary>
        private static void OnSelectionsChanged(BindableObject bindable,
                                                object oldValue,
                                                object newValue) {
            MultiSelectListView multiSelectListView = bindable as MultiSelectListView;
            List<string> newListValue = newValue as List<string>;
            if (multiSelectListView?.ListViewModel != null && newListValue != null) {
                multiSelectListView.ListViewModel.Selections = newListValue;
            }
        }
        #endregion Property Changes Event Handling
    }
}
