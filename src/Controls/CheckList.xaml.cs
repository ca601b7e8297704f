/*
 * Implements a collapsible check-list panel as a Frame whose bindable properties feed a
 * CheckListViewModel, which its XAML content is bound to. Each property-changed callback copies
 * the new value into that view model. The page binds to the control while the rows read the view
 * model. Setting IsShown to true hands over the current items, measures a height from the view
 * model's wrapped rows and animates the frame open. Setting it to false animates the frame down to
 * zero size and hides it once the animation's duration has passed. Tapping a row flips that row's
 * IsChecked and clears the list selection.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrameBex.Controls {
	public partial class CheckList : Frame {
        #region private fields
        /// <summary>
        /// Default RowHeight, which the constructor copies into the view model through the
        /// ListViewModel setter.
        /// </summary>
        private const int DEFAULT_CHECK_LIST_ROW_HEIGHT = 40;
        private const float DEFAULT_MAX_HEIGHT = 400f;
        private const float DEFAULT_MAX_WIDTH = 200f;
        /// <summary>
        /// Length of both size animations and also the delay of the hide timer in ShrinkOutOfSight,
        /// so the frame disappears just as the collapse ends.
        /// </summary>
        private const uint WIDTH_HEIGHT_ANIMATION_MILLISECONDS = 500;
        /// <summary>
        /// Used by CalculatedHeight only when the idiom is Phone; every other idiom adds
        /// TABLET_LIST_OVERHEAD instead.
        /// </summary>
        private const float PHONE_LIST_OVERHEAD = 150f; // Height of the title label, check all/uncheck all buttons
        private const float TABLET_LIST_OVERHEAD = 200f; // Height of the title label, check all/uncheck all buttons
        #endregion private fields

        #region public abstraction bindable properties
        /// <summary>
        /// Registered with a literal name and given no CLR wrapper; its callback copies the text
        /// into the view model's Title.
        /// </summary>
        public static readonly BindableProperty TitleProperty = BindableProperty.Create("Title",
                                                                                        typeof(string),
                                                                                        typeof(CheckList),
                                                                                        string.Empty,
                                                                                        BindingMode.OneWay,
                                                                                        propertyChanged: OnTitleChanged);

        /// <summary>
        /// Both array properties default to a one-element array holding an empty string rather than
        /// an empty array. Defaults do not run the changed callbacks, so the view model gets
        /// CheckListItems only from a later assignment or when IsShown turns true.
        /// </summary>
        public static readonly BindableProperty CheckListItemsProperty = BindableProperty.Create(nameof(CheckListItems),
                                                                                                 typeof(string[]),
                                                                                                 typeof(CheckList),
                                                                                                 new string[] { string.Empty },
                                                                                                 BindingMode.OneWay,
                                                                                                 propertyChanged: OnCheckListItemsChanged);

        public static readonly BindableProperty SelectionsProperty = BindableProperty.Create(nameof(Selections),
                                                                                             typeof(string[]),
                                                                                             typeof(CheckList),
                                                                                             new string[] { string.Empty },
                                                                                             BindingMode.OneWay,
                                                                                             propertyChanged: OnSelectionsChanged);

        public static readonly BindableProperty RowHeightProperty = BindableProperty.Create(nameof(RowHeight),
                                                                                            typeof(int),
                                                                                            typeof(CheckList),
                                                                                            DEFAULT_CHECK_LIST_ROW_HEIGHT,
                                                                                            BindingMode.OneWay,
                                                                                            propertyChanged: OnRowHeightChanged);

        /// <summary>
        /// MaxHeight and FixedWidth have no changed callback and are read only by GrowIntoSight, so
        /// a change takes effect the next time the list is shown.
        /// </summary>
        public static readonly BindableProperty MaxHeightProperty = BindableProperty.Create(nameof(MaxHeight),
                                                                                            typeof(float),
                                                                                            typeof(CheckList),
                                                                                            DEFAULT_MAX_HEIGHT,
                                                                                            BindingMode.OneWay);

        public static readonly BindableProperty FixedWidthProperty = BindableProperty.Create(nameof(FixedWidth),
                                                                                             typeof(float),
                                                                                             typeof(CheckList),
                                                                                             DEFAULT_MAX_WIDTH,
                                                                                             BindingMode.OneWay);

        /// <summary>
        /// OnIsShownChanged runs only when the value actually changes, so setting true while
        /// already true neither re-measures nor re-animates.
        /// </summary>
        public static readonly BindableProperty IsShownProperty = BindableProperty.Create(nameof(IsShown),
                                                                                          typeof(bool),
                                                                                          typeof(CheckList),
                                                                                          false,
                                                                                          BindingMode.OneWay,
                                                                                          propertyChanged: OnIsShownChanged);
        #endregion public abstraction bindable properties

        #region public abstraction properties
        public string[] Selections {
            get { return (string[])GetValue(SelectionsProperty); }
            set { SetValue(SelectionsProperty, value); }
        }

        public string[] CheckListItems {
            get { return (string[])GetValue(CheckListItemsProperty); }
            set { SetValue(CheckListItemsProperty, value); }
        }

        public int RowHeight {
            get { return (int)GetValue(RowHeightProperty); }
            set { SetValue(RowHeightProperty, value); }
        }

        public float MaxHeight {
            get { return (float)GetValue(MaxHeightProperty); }
            set { SetValue(MaxHeightProperty, value); }
        }

        public float FixedWidth {
            get { return (float)GetValue(FixedWidthProperty); }
            set { SetValue(FixedWidthProperty, value); }
        }

        public bool IsShown {
            get { return (bool)GetValue(IsShownProperty); }
            set { SetValue(IsShownProperty, value); }
        }
        #endregion public abstraction properties

        #region private view model properties
        private CheckListViewModel _listViewModel;

        /// <summary>
        /// Assigning a view model copies the current RowHeight into it; the handler ignores the old
        /// value of 0. Title, Selections and items are not copied here.
        /// </summary>
        public CheckListViewModel ListViewModel {
            get { return _listViewModel; }
            set { _listViewModel = value; OnRowHeightChanged(this, 0, RowHeight); OnPropertyChanged(); }
        }
        #endregion private view model properties

        /// <summary>
        /// Starts hidden with zero size requests, so the control takes no space until IsShown
        /// becomes true.
        /// </summary>
        public CheckList() {
            // default the frame to not show
            base.IsVisible = false;
            base.WidthRequest = 0;
            base.HeightRequest = 0;
            // Initialize view model
            ListViewModel = new CheckListViewModel();
            // initialize the UI; its bindings read the view model, while the control's own
            // properties keep the BindingContext of the page that uses it
            InitializeComponent();
            // Content exists only after InitializeComponent has run, so this assignment has to
            // follow it.
            Content.BindingContext = ListViewModel;
        }

        #region public methods
        /// <summary>
        /// The frame is made visible right away while the animation plays, because Commit starts
        /// the animation and returns without waiting for it.
        /// </summary>
        public void GrowIntoSight() {
            // calculate width and height for the wrapping frame
            float width = FixedWidth;
            // Example on a phone with 40-unit rows: 5 items give 150 + 5 * 40 = 350, which stays
            // under the default MaxHeight of 400; 10 items give 550, which is cut down to 400.
            double height = Math.Max(MinimumHeightRequest, Math.Min(MaxHeight, CalculatedHeight()));

            // animate the size of the parent frame
            AnimateToWidthHeight(width, height, Easing.SpringIn);

            // Reveal the frame
            IsVisible = true;
        }

        /// <summary>
        /// IsVisible stays true during the collapse so it can be seen. The timer callback returns
        /// false, so it fires only once.
        /// </summary>
        public void ShrinkOutOfSight() {
            // collapse down to default size
            AnimateToWidthHeight(0, 0, Easing.SpringOut);

            // Remove the frame once the collapse has played, unless it was shown again meanwhile
            Device.StartTimer(TimeSpan.FromMilliseconds(WIDTH_HEIGHT_ANIMATION_MILLISECONDS), () => { IsVisible = IsShown; return false; });
        }
        #endregion public methods

        #region private methods
        /// <summary>
        /// Adds a fixed overhead for the idiom to one row height per wrapped item. When
        /// WrappedItems is null only the overhead counts, for example 200 on a tablet.
        /// </summary>
        private float CalculatedHeight() {
            return (Device.Idiom == TargetIdiom.Phone ? PHONE_LIST_OVERHEAD : TABLET_LIST_OVERHEAD) + (ListViewModel.WrappedItems == null ? 0 : ListViewModel.CheckListRowHeight * ListViewModel.WrappedItems.Count());
        }

        /// <summary>
        /// Animates WidthRequest and HeightRequest from the current rendered Width and Height, so a
        /// grow started mid-collapse continues from the present size instead of jumping to zero.
        /// Both animations share the same length and easing and run together.
        /// </summary>
        private void AnimateToWidthHeight(double width, double height, Easing easing) {
            Animation widthAnimation = new Animation(a => this.WidthRequest = a,
                                                                      Width,
                                                                      width,
                                                                      easing);
            Animation heightAnimation = new Animation(a => this.HeightRequest = a,
                                                        Height,
                                                        height,
                                                        easing);

            widthAnimation.Commit(this, "WidthAnimation",
                             length: WIDTH_HEIGHT_ANIMATION_MILLISECONDS,
                             easing: easing);
            heightAnimation.Commit(this, "HeightAnimation",
                             length: WIDTH_HEIGHT_ANIMATION_MILLISECONDS,
                             easing: easing);
        }
        #endregion private methods

        #region event handlers
        /// <summary>
        /// Rows work as toggles: each tap flips IsChecked, and clearing SelectedItem lets the same
        /// row be tapped again. Clearing it raises ItemSelected once more with a null item, which
        /// the first guard ignores.
        /// </summary>
        private void OnItemSelected(object sender, SelectedItemChangedEventArgs e) {
            // don't do anything if we just de-selected the row or we don't have a view model yet
            if (e.SelectedItem == null || ListViewModel == null) return;

            // cast item and sender to something useful
            ListView listView = sender as ListView;
            // Items of any other type are not toggled and stay selected.
            WrappedListItem<ItemModel> selectedCheckListItem = e.SelectedItem as WrappedListItem<ItemModel>;
            if (listView != null && selectedCheckListItem != null) {
                // mark selected item as checked/unchecked
                selectedCheckListItem.IsChecked = !selectedCheckListItem.IsChecked;
                // deselect the item
                listView.SelectedItem = null;
            }
        }
        #endregion event handlers

        #region property change handling
        /// <summary>
        /// Values that are not string arrays, including null, are rejected, so the view model keeps
        /// its previous items. Accepted arrays go to the view model's CheckListItems.
        /// </summary>
        private static void OnCheckListItemsChanged(BindableObject bindable,
                                                    object oldValue,
                                                    object newValue) {
            CheckList checkList = bindable as CheckList;
            string[] newArrayValue = newValue as string[];
            if (checkList != null && newArrayValue != null) {
                checkList.CheckListItems = newArrayValue;
                checkList.ListViewModel.CheckListItems = checkList.CheckListItems;
            }
        }

        /// <summary>
        /// Unlike the items handler, this one passes a null or non-array value on to the view
        /// model's Selections as null.
        /// </summary>
        private static void OnSelectionsChanged(BindableObject bindable,
                                                object oldValue,
                                                object newValue) {
            CheckList checkList = bindable as CheckList;
            if (checkList != null && checkList.ListViewModel != null) {
                checkList.ListViewModel.Selections = newValue as string[];
            }
        }

        private static void OnTitleChanged(BindableObject bindable,
                                           object oldValue,
                                           object newValue) {
            CheckList checkList = bindable as CheckList;
            if (checkList != null && checkList.ListViewModel != null) {
                checkList.ListViewModel.Title = newValue as string;
            }
        }

        /// <summary>
        /// Also called directly by the ListViewModel setter. CalculatedHeight reads the new height
        /// at the next GrowIntoSight; changing it while the list is shown does not resize the
        /// frame.
        /// </summary>
        private static void OnRowHeightChanged(BindableObject bindable,
                                               object oldValue,
                                               object newValue) {
            CheckList checkList = bindable as CheckList;
            if (checkList != null && checkList.ListViewModel != null) {
                checkList.ListViewModel.CheckListRowHeight = (int)newValue;
            }
        }

        /// <summary>
        /// A non-bool value is ignored. On true the current items are handed over before
        /// GrowIntoSight, so the height is measured against those items. On false the frame
        /// collapses and the timer hides it afterwards.
        /// </summary>
        private static void OnIsShownChanged(BindableObject bindable,
                                             object oldValue,
                                             object newValue) {
            CheckList checkList = bindable as CheckList;
            if (checkList != null && checkList.ListViewModel != null && newValue is bool) {
                bool isShown = (bool)newValue;

                if (isShown) {
                    checkList.ListViewModel.CheckListItems = checkList.CheckListItems;
                    checkList.GrowIntoSight();
                }
                else {
                    checkList.ShrinkOutOfSight();
                }
            }
        }
        #endregion property change handling
    }
}
