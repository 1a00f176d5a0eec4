/*
 * Shows the alarm count over the locations map as white text next to an alarm icon, on a dark red
 * background at 0.9 alpha. Setting Number rewrites the label at once.
 */
using Telneria.Helpers;
using Xamarin.Forms;

namespace Telneria.Pages.Locations.LocationMap.OverlayWidgets
{
    /// <summary>How many locations of the map have active alarms.</summary>
    public class AlarmIndicator : OverlayWidget
    {
        private readonly Label _numberLabel = NewLabel(true);
        private int _number;

        public AlarmIndicator()
        {
            _numberLabel.TextColor = Color.White;
            BackgroundColor = Color.FromHex("#B6000F").MultiplyAlpha(0.9);
            Content = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 4,
                Children =
                {
                    new Image { Source = "ic_alarms", WidthRequest = 16, HeightRequest = 16 },
                    _numberLabel
                }
            };
            // The label reads a count of 0 before Number is ever set.
            Update();
        }

        public int Number
        {
            get => _number;
            set
            {
                _number = value;
                Update();
            }
        }

        private void Update()
        {
            _numberLabel.Text = $"{TranslationHelper.Translate("generic_alarms")}: {Number}";
        }
    }
}
