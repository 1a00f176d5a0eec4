using Telneria.Helpers;
using Xamarin.Forms;

namespace Telneria.Pages.Locations.LocationMap.OverlayWidgets
{
    /// <summary>The scale of the map: the search radius, in the unit of the app settings.</summary>
    public class DistanceLegend : OverlayWidget
    {
        private readonly Label _distanceLabel = NewLabel(true);
        private int _distance;

        public DistanceLegend()
        {
            Content = new StackLayout
            {
                Spacing = 2,
                Children =
                {
                    new BoxView { HeightRequest = 2, WidthRequest = 60, Color = Color.Black, HorizontalOptions = LayoutOptions.Start },
                    _distanceLabel
                }
            };
            Update();
        }

        /// <summary>The radius in km; shown converted when the app shows miles.</summary>
        public int Distance
        {
            get => _distance;
            set
            {
                _distance = value;
                Update();
            }
        }

        private void Update()
        {
            var shown = AppSettingsHelper.IsKmOn ? Distance : (int) UnitOfMeasurementHelper.FromKmToMiles(Distance);
            _distanceLabel.Text = $"{shown} {AppSettingsHelper.DistanceUnitOfMeasureText}";
        }
    }
}
