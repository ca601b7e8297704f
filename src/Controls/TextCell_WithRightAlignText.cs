/*
 * Builds a list row with a title on the left and a detail on the right, the detail drawn in a
 * color parsed from a hex string. Title and Detail read and write the labels directly.
 */
using Xamarin.Forms;

namespace BrameBex.Controls
{
    class TextCell_WithRightAlignText : CustomDisplayViewCell
    {
        Label detailLabel;
        Label titleLabel;
        Color detailTextColor;

        public TextCell_WithRightAlignText(string title, string detail, string detailColorHex)
        {
            detailTextColor = Color.FromHex("#959599");

            titleLabel = new Label { Text = title, HorizontalOptions = LayoutOptions.StartAndExpand };

            // Color.FromHex parses the caller's string, e.g. "#FF0000" for red.
            detailLabel = new Label { Text = detail, TextColor = Color.FromHex(detailColorHex), HorizontalOptions = LayoutOptions.EndAndExpand };

            var stackLayout = new StackLayout()
            {
                Padding = new Thickness(15, 10),
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center,
                Children = {
                    titleLabel,
                    detailLabel
                }
            };

            View = stackLayout;
            // Leaves the DetailTextColor getter matching the color already applied to detailLabel.
            detailTextColor = Color.FromHex(detailColorHex);
        }

        public string Detail
        {
            get { return detailLabel.Text; }
            set { detailLabel.Text = value; }
        }

        public string Title
        {
            get { return titleLabel.Text; }
            set { titleLabel.Text = value; }
        }

        /// <summary>
        /// Setting the color updates both the stored value and the visible label.
        /// </summary>
        public Color DetailTextColor
        {
            get { return detailTextColor; }
            set
            {
                detailTextColor = value;
                detailLabel.TextColor = value;
            }
        }

    }
}
