/*
 * Draws a pill-shaped map badge: an icon and a bold count inside a rounded frame. TextColor,
 * ImageSource and BgColor read and write straight through to the label, image and frame, so
 * setting them restyles the badge at once. Number both stores the count and rewrites the label
 * text.
 */
using Xamarin.Forms;

namespace Telneria.Pages.Locations.LocationMap.OverlayWidgets
{
    /// <summary>
    /// A coloured badge with an icon and a count, shown over the map instead of pins when there are
    /// too many to draw.
    /// </summary>
    public class LocationLabel : ContentView
    {
        private readonly Frame _frame;
        private readonly Image _image;
        private readonly Label _numberLabel;
        private int _number;

        public LocationLabel()
        {
            _image = new Image { WidthRequest = 20, HeightRequest = 20, VerticalOptions = LayoutOptions.Center };
            _numberLabel = new Label
            {
                FontSize = 16,
                FontAttributes = FontAttributes.Bold,
                VerticalTextAlignment = TextAlignment.Center
            };
            _frame = new Frame
            {
                Padding = new Thickness(10, 6),
                CornerRadius = 16,
                HasShadow = false,
                Content = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 6,
                    Children = { _image, _numberLabel }
                }
            };
            Content = _frame;
            // Set through the property rather than the field, so the badge shows "0" from the
            // start instead of an empty label.
            Number = 0;
        }

        public Color TextColor
        {
            get => _numberLabel.TextColor;
            set => _numberLabel.TextColor = value;
        }

        public ImageSource ImageSource
        {
            get => _image.Source;
            set => _image.Source = value;
        }

        public Color BgColor
        {
            // The frame, not this view, takes the colour, so it fills only the rounded shape.
            get => _frame.BackgroundColor;
            set => _frame.BackgroundColor = value;
        }

        public int Number
        {
            get => _number;
            set
            {
                _number = value;
                _numberLabel.Text = value.ToString();
            }
        }
    }
}
