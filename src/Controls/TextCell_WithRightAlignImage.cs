/*
 * Builds a list cell showing a main label, a small grey detail label and a trailing icon chosen
 * from an AccessoryType. Every constructor chains to the four-argument one, which builds the
 * layout and then calls setIconImage. Afterwards the Text and Detail setters write straight to the
 * labels, ImageType re-runs setIconImage, and Name is only stored.
 */
using Xamarin.Forms;
using BrameBex.OBDELIA_Interfaces;

namespace BrameBex.Controls
{
    internal class TextCell_WithRightAlignImage : ViewCell
    {
        Image iconImage;
        Label mainLabel;
        Label detailLabel;
        string _text;
        string _detail;
        string _name;

        Enumerations.AccessoryType imageType;

        public TextCell_WithRightAlignImage() : this("", "", Enumerations.AccessoryType.None)
        {
        }

        /// <summary>
        /// Takes name before text: new("row1", "Hello", Checkmark) shows Hello, stores Name row1
        /// and leaves Detail empty.
        /// </summary>
        public TextCell_WithRightAlignImage(string name, string text, Enumerations.AccessoryType _imageType) : this(text, "", name, _imageType)
        {
        }

        public TextCell_WithRightAlignImage(string text, Enumerations.AccessoryType _imageType) : this(text, "", "", _imageType)
        {
        }

        public TextCell_WithRightAlignImage(string text, string detail, string name, Enumerations.AccessoryType _imageType)
        {
            imageType = _imageType;

            _text = text;
            _detail = detail;
            _name = name;

            // The labels and image are kept in fields so later setters change what is shown.
            mainLabel = new Label { Text = _text };

            detailLabel = new Label { Text = _detail, TextColor = Color.FromHex("#959599"), FontSize = 10 };

            iconImage = new Image
            {
                Aspect = Aspect.AspectFill,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };

            RelativeLayout relativeLayout = new RelativeLayout();

            // The single constraint here is X: the label starts at half the layout's height, e.g.
            // X 20 for a 40-unit-tall layout.
            relativeLayout.Children.Add(mainLabel,
                Constraint.RelativeToParent((parent) => parent.Height /2));

            // X sits 300 units right of the layout's left edge and Y 2 units above its bottom.
            relativeLayout.Children.Add(detailLabel,
                Constraint.RelativeToParent((parent) => parent.Bounds.Left + 300),
                Constraint.RelativeToParent((parent) => parent.Height - 2));

            var innterStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Children = {
                    relativeLayout
                }
            };

            // Padding is left 5, top 10, right 10, bottom 10; the icon follows the text column
            // horizontally.
            var stackLayout = new StackLayout()
            {
                Padding = new Thickness(5, 10, 10, 10),
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center,
                Children = {
                    innterStack,
                    iconImage
                }
            };

            View = stackLayout;

            setIconImage();
        }

        void setIconImage()
        {
            // empty.png is the fallback for any AccessoryType value the switch does not list.
            ImageSource imageSource = ImageSource.FromFile("empty.png");
            // Default sizes, which only the disclosure indicator changes.
            iconImage.HeightRequest = -1;
            iconImage.WidthRequest = -1;
            iconImage.Scale = 1;
            switch(imageType) {
                case Enumerations.AccessoryType.Checkmark:
                    imageSource = ImageSource.FromFile("linkedIconGreen.png");
                    break;
                case Enumerations.AccessoryType.DisclosureIndicator:
                    imageSource = ImageSource.FromFile("right_arrow.png");
                    // These sizes hold until ImageType changes again.
                    iconImage.HeightRequest = 20;
                    iconImage.WidthRequest = 10;
                    // Scale 0.3 draws the 10 by 20 request at under a third of its size.
                    iconImage.Scale = 0.3;
                    break;
                case Enumerations.AccessoryType.DetailDisclosureButton:
                    imageSource = ImageSource.FromFile("information_icon.png");
                    break;
                case Enumerations.AccessoryType.None:
                    imageSource = ImageSource.FromFile("empty.png");
                    break;
            }
            iconImage.Source = imageSource;
        }

        public string Text
        {
            get { return _text; }
            set {
                _text = value;
                mainLabel.Text = value;
            }
        }

        public string Detail
        {
            get { return _detail; }
            set {
                _detail = value;
                detailLabel.Text = value;
            }
        }

        /// <summary>
        /// Setting ImageType rebuilds the icon source and size at once.
        /// </summary>
        public Enumerations.AccessoryType ImageType
        {
            get { return imageType; }
            set {
                imageType = value;
                setIconImage();
            }

        }

        /// <summary>
        /// Name is never displayed; it only holds a value for callers.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
    }
}
