/*
 * A horizontal row of Buttons that act as one choice, with SelectedValue holding the chosen
 * button's text. Each Button added as a child sets SelectedValue when clicked. Each change of
 * SelectedValue bolds the matching button, unbolds the others, and then raises ValueChanged.
 */
using System;
using Xamarin.Forms;

namespace BrameBex.Controls
{
    /// <summary>
    /// A row of segments, the buttons given as its children; tapping one selects its text.
    /// ValueChanged is raised whenever SelectedValue changes, from a tap or from code.
    /// </summary>
    public class SegmentedControl : StackLayout
    {
        /// <summary>
        /// The default is null, so no segment is bold until a value is set.
        /// </summary>
        public static readonly BindableProperty SelectedValueProperty = BindableProperty.Create(nameof(SelectedValue),
                                                                                                typeof(string),
                                                                                                typeof(SegmentedControl),
                                                                                                null,
                                                                                                propertyChanged: OnSelectedValueChanged);

        public event EventHandler ValueChanged;

        public SegmentedControl()
        {
            Orientation = StackOrientation.Horizontal;
        }

        public string SelectedValue {
            get { return (string)GetValue(SelectedValueProperty); }
            set { SetValue(SelectedValueProperty, value); }
        }

        /// <summary>
        /// Only Button children get the click handler; other views can sit in the row but cannot be
        /// selected.
        /// </summary>
        protected override void OnChildAdded(Element child)
        {
            base.OnChildAdded(child);
            var segment = child as Button;
            if (segment != null) {
                // Setting the value that is already selected raises no property change, so tapping
                // the bold segment again does not raise ValueChanged.
                segment.Clicked += (sender, e) => SelectedValue = segment.Text;
            }
        }

        private static void OnSelectedValueChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (SegmentedControl)bindable;
            foreach (var child in control.Children) {
                var segment = child as Button;
                if (segment != null) {
                    // Matched by exact, case-sensitive text; buttons with the same text are bolded
                    // together, and a value that matches no button leaves all of them plain.
                    segment.FontAttributes = segment.Text == (string)newValue ? FontAttributes.Bold : FontAttributes.None;
                }
            }
            // Raised after the fonts are updated, so handlers see the new bolding.
            control.ValueChanged?.Invoke(control, EventArgs.Empty);
        }
    }
}
