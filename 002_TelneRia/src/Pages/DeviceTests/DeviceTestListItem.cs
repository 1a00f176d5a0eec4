/*
 * List cell built in code for a device test. It has six bindable properties: date, icon colour,
 * comment, icon source, test name and the test itself. All six share one property-changed callback
 * that calls Refresh. Refresh copies the current values into the image, the colour bar and the
 * three labels. Test holds the DeviceTest for readers of the cell, but Refresh does not use it.
 */
using Telneria.Models.Api.DeviceModels;
using Xamarin.Forms;

namespace Telneria.Pages.DeviceTests
{
    /// <summary>
    /// A row of the device tests list: the result icon (coloured, with its comment), the test's
    /// name and its date.
    /// </summary>
    public class DeviceTestListItem : ViewCell
    {
        public static readonly BindableProperty DateProperty = Create(nameof(Date), typeof(string));
        /// <summary>
        /// The colour is gray until a value is bound.
        /// </summary>
        public static readonly BindableProperty IconColorProperty = Create(nameof(IconColor), typeof(Color), Color.Gray);
        public static readonly BindableProperty IconCommentProperty = Create(nameof(IconComment), typeof(string));
        public static readonly BindableProperty IconSourceProperty = Create(nameof(IconSource), typeof(string));
        public static readonly BindableProperty TestNameProperty = Create(nameof(TestName), typeof(string));
        public static readonly BindableProperty TestProperty = Create(nameof(Test), typeof(DeviceTest));

        /// <summary>
        /// The controls are created by field initialisers, so they exist before the constructor
        /// body runs.
        /// </summary>
        private readonly Image _icon = new Image { WidthRequest = 30, HeightRequest = 30, VerticalOptions = LayoutOptions.Center };
        private readonly BoxView _colorBar = new BoxView { WidthRequest = 4, VerticalOptions = LayoutOptions.FillAndExpand };
        private readonly Label _nameLabel = new Label { FontSize = 16, FontAttributes = FontAttributes.Bold };
        private readonly Label _dateLabel = new Label { FontSize = 13 };
        private readonly Label _commentLabel = new Label { FontSize = 13 };

        public DeviceTestListItem()
        {
            View = new Frame
            {
                Margin = new Thickness(10, 5),
                Padding = new Thickness(10),
                HasShadow = true,
                Content = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children =
                    {
                        _colorBar,
                        _icon,
                        new StackLayout { Spacing = 2, Children = { _nameLabel, _dateLabel, _commentLabel } }
                    }
                }
            };
            // Draws the default values once, such as the gray colour bar, before any binding sets
            // a property.
            Refresh();
        }

        public string Date { get => (string)GetValue(DateProperty); set => SetValue(DateProperty, value); }

        public Color IconColor { get => (Color)GetValue(IconColorProperty); set => SetValue(IconColorProperty, value); }

        public string IconComment { get => (string)GetValue(IconCommentProperty); set => SetValue(IconCommentProperty, value); }

        public string IconSource { get => (string)GetValue(IconSourceProperty); set => SetValue(IconSourceProperty, value); }

        public string TestName { get => (string)GetValue(TestNameProperty); set => SetValue(TestNameProperty, value); }

        public DeviceTest Test { get => (DeviceTest)GetValue(TestProperty); set => SetValue(TestProperty, value); }

        /// <summary>
        /// Every property is created through this helper, so a change to any one of them redraws
        /// the whole cell.
        /// </summary>
        private static BindableProperty Create(string name, System.Type type, object defaultValue = null) =>
            BindableProperty.Create(name, type, typeof(DeviceTestListItem), defaultValue,
                propertyChanged: (b, o, n) => ((DeviceTestListItem)b).Refresh());

        private void Refresh()
        {
            // Skips the update if the controls do not exist yet.
            if (_icon == null)
            {
                return;
            }
            _icon.Source = IconSource;
            _colorBar.Color = IconColor;
            _nameLabel.Text = TestName;
            _dateLabel.Text = Date;
            _commentLabel.Text = IconComment;
            // The comment text takes the same colour as the bar, so a red result colour tints
            // both.
            _commentLabel.TextColor = IconColor;
        }
    }
}
