using Telneria.Helpers;
using Xamarin.Forms;

namespace Telneria.Pages.Locations.LocationMap.OverlayWidgets
{
    /// <summary>
    /// The counts of the locations map: locations inside the small (near) and the big (far) circle,
    /// out of all those the search found.
    /// </summary>
    public class LocationIndicator : OverlayWidget
    {
        private readonly Label _nearLabel = NewLabel();
        private readonly Label _farLabel = NewLabel();
        private readonly Label _totalLabel = NewLabel(true);
        private int _nearLocationsNumber;
        private int _farLocationsNumber;
        private int _locationsNumber;

        public LocationIndicator()
        {
            Content = new StackLayout
            {
                Spacing = 2,
                Children = { _totalLabel, _nearLabel, _farLabel }
            };
            Update();
        }

        public int NearLocationsNumber
        {
            get => _nearLocationsNumber;
            set
            {
                _nearLocationsNumber = value;
                Update();
            }
        }

        public int FarLocationsNumber
        {
            get => _farLocationsNumber;
            set
            {
                _farLocationsNumber = value;
                Update();
            }
        }

        /// <summary>All the locations the search found (the map may draw fewer).</summary>
        public int LocationsNumber
        {
            get => _locationsNumber;
            set
            {
                _locationsNumber = value;
                Update();
            }
        }

        private void Update()
        {
            _totalLabel.Text = $"{TranslationHelper.Translate("generic_locations")}: {LocationsNumber}";
            _nearLabel.Text = $"{TranslationHelper.Translate("generic_near_locations")}: {NearLocationsNumber}";
            _farLabel.Text = $"{TranslationHelper.Translate("generic_far_locations")}: {FarLocationsNumber}";
        }
    }
}
