/*
 * Draws one horizontal row from eight bindable properties: a colour square, an optional logo, a
 * name, a total and a percentage. All eight properties share the Changed callback, which reruns
 * Update to rewrite the five child views from the current values. Because of this, setting the
 * properties in any order gives the same row. The constructor builds the row and then calls Update
 * once for the default values. DisplayText is read back from the labels, so it always matches what
 * Update last wrote.
 */
using System.Globalization;
using Xamarin.Forms;

namespace Telneria.Templates
{
    /// <summary>
    /// One brand's line under the sales chart: its colour, logo, name, total and share of the sales.
    /// </summary>
    public class ProductStats : ContentView
    {
        /// <summary>
        /// Color and ProductColor are hex strings for Color.FromHex. If either is null or empty,
        /// the square falls back to gray and the name to the default colour.
        /// </summary>
        public static readonly BindableProperty ColorProperty = BindableProperty.Create(
            nameof(Color), typeof(string), typeof(ProductStats), null, propertyChanged: Changed);

        public static readonly BindableProperty ProductColorProperty = BindableProperty.Create(
            nameof(ProductColor), typeof(string), typeof(ProductStats), null, propertyChanged: Changed);

        /// <summary>
        /// HasImage alone does not show the logo: Update also needs a non-empty Image.
        /// </summary>
        public static readonly BindableProperty HasImageProperty = BindableProperty.Create(
            nameof(HasImage), typeof(bool), typeof(ProductStats), false, propertyChanged: Changed);

        public static readonly BindableProperty ImageProperty = BindableProperty.Create(
            nameof(Image), typeof(string), typeof(ProductStats), null, propertyChanged: Changed);

        public static readonly BindableProperty ProductNameProperty = BindableProperty.Create(
            nameof(ProductName), typeof(string), typeof(ProductStats), null, propertyChanged: Changed);

        /// <summary>
        /// It is nullable so that a missing total shows "-" instead of 0.
        /// </summary>
        public static readonly BindableProperty TotalProperty = BindableProperty.Create(
            nameof(Total), typeof(double?), typeof(ProductStats), null, propertyChanged: Changed);

        public static readonly BindableProperty SaleUnitOfMeasureProperty = BindableProperty.Create(
            nameof(SaleUnitOfMeasure), typeof(string), typeof(ProductStats), null, propertyChanged: Changed);

        public static readonly BindableProperty PercentageProperty = BindableProperty.Create(
            nameof(Percentage), typeof(string), typeof(ProductStats), null, propertyChanged: Changed);

        /// <summary>
        /// These fixed-size views stay for the life of the control; Update changes only their
        /// properties, never the views themselves.
        /// </summary>
        private readonly BoxView _colorBox = new BoxView { WidthRequest = 12, HeightRequest = 12, VerticalOptions = LayoutOptions.Center };
        private readonly Image _image = new Image { WidthRequest = 24, HeightRequest = 24 };
        private readonly Label _name = new Label { VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.StartAndExpand };
        private readonly Label _total = new Label { VerticalOptions = LayoutOptions.Center };
        private readonly Label _percentage = new Label { VerticalOptions = LayoutOptions.Center, FontAttributes = FontAttributes.Bold };

        public ProductStats()
        {
            Content = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { _colorBox, _image, _name, _total, _percentage }
            };
            // Default values do not raise propertyChanged, so without this call the square would
            // have no colour and the total no "-" until some property was set.
            Update();
        }

        public string Color { get => (string)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }

        public string ProductColor { get => (string)GetValue(ProductColorProperty); set => SetValue(ProductColorProperty, value); }

        public bool HasImage { get => (bool)GetValue(HasImageProperty); set => SetValue(HasImageProperty, value); }

        public string Image { get => (string)GetValue(ImageProperty); set => SetValue(ImageProperty, value); }

        public string ProductName { get => (string)GetValue(ProductNameProperty); set => SetValue(ProductNameProperty, value); }

        public double? Total { get => (double?)GetValue(TotalProperty); set => SetValue(TotalProperty, value); }

        public string SaleUnitOfMeasure { get => (string)GetValue(SaleUnitOfMeasureProperty); set => SetValue(SaleUnitOfMeasureProperty, value); }

        public string Percentage { get => (string)GetValue(PercentageProperty); set => SetValue(PercentageProperty, value); }

        /// <summary>
        /// The text the line shows, e.g. "Brand A 12.5 L 42%".
        /// </summary>
        public string DisplayText => $"{_name.Text} {_total.Text} {_percentage.Text}".Trim();

        /// <summary>
        /// One callback serves all eight properties, so each change rewrites the whole row, not
        /// just the view that property feeds.
        /// </summary>
        private static void Changed(BindableObject bindable, object oldValue, object newValue)
        {
            ((ProductStats)bindable).Update();
        }

        private void Update()
        {
            // The Color property hides the Color type inside this class, so the type is written
            // out in full.
            _colorBox.Color = string.IsNullOrEmpty(Color) ? Xamarin.Forms.Color.Gray : Xamarin.Forms.Color.FromHex(Color);
            _image.IsVisible = HasImage && !string.IsNullOrEmpty(Image);
            // The string converts implicitly to an ImageSource, and the source is set even while
            // the image is hidden.
            _image.Source = string.IsNullOrEmpty(Image) ? null : Image;
            _name.Text = ProductName;
            _name.TextColor = string.IsNullOrEmpty(ProductColor) ? Xamarin.Forms.Color.Default : Xamarin.Forms.Color.FromHex(ProductColor);
            // The total is rounded to two places and printed with a dot. For example, Total
            // 12.3456 with unit "L" gives "12.35 L". A null unit leaves a trailing space after the
            // number.
            _total.Text = Total == null ? "-" : System.Math.Round(Total.Value, 2).ToString(CultureInfo.InvariantCulture) + " " + SaleUnitOfMeasure;
            _percentage.Text = Percentage;
        }
    }
}
