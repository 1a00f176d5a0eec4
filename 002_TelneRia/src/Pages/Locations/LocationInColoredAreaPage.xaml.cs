using System.Collections.Generic;
using System.Collections.ObjectModel;
using Telneria.Helpers;
using Telneria.Models.Api.LocationsModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Pages.Locations
{
    /// <summary>Which area of the locations map a LocationInColoredAreaPage lists.</summary>
    public enum LocationInColoredAreaPageType
    {
        /// <summary>The small circle: locations within half the radius.</summary>
        SMALL_RADIUS,

        /// <summary>The big circle: locations between half the radius and the radius.</summary>
        BIG_RADIUS,

        /// <summary>The locations with active alarms.</summary>
        ALARMS
    }

    /// <summary>
    /// The locations inside one coloured area of the locations map; a tap opens the location.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LocationInColoredAreaPage : ContentPage
    {
        private readonly ObservableCollection<Location> _locations;

        public LocationInColoredAreaPage(List<Location> locations, LocationInColoredAreaPageType type)
        {
            InitializeComponent();
            Type = type;
            TitleLabel.Text = TranslationHelper.Translate(TitleKey(type));
            // A copy: the map's lists are refilled on its next fetch.
            _locations = new ObservableCollection<Location>(locations ?? new List<Location>());
            LocationsListView.ItemsSource = _locations;
            UpdateEmpty();
        }

        public LocationInColoredAreaPageType Type { get; }

        private static string TitleKey(LocationInColoredAreaPageType type)
        {
            switch (type)
            {
                case LocationInColoredAreaPageType.SMALL_RADIUS:
                    return "generic_near_locations";
                case LocationInColoredAreaPageType.BIG_RADIUS:
                    return "generic_far_locations";
                default:
                    return "generic_locations_with_alarms";
            }
        }

        private void UpdateEmpty()
        {
            EmptyLabel.IsVisible = _locations.Count == 0;
            LocationsListView.IsVisible = _locations.Count > 0;
        }

        private void OnLocationSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem is not Location location)
            {
                return;
            }

            // Cleared so the same row can be tapped again.
            LocationsListView.SelectedItem = null;
            CommonHelper.ManageDoubleClick(() =>
            {
                App.NavigationService.NavigateAsync(new LocationsDetailPage(location, OnLocationDeleted, OnLocationUpdated));
            });
        }

        private void OnLocationDeleted(Location location)
        {
            _locations.Remove(location);
            UpdateEmpty();
        }

        private void OnLocationUpdated(Location location)
        {
            for (var i = 0; i < _locations.Count; i++)
            {
                if (_locations[i].core.guid.Equals(location.core.guid))
                {
                    _locations[i] = location;
                }
            }
        }
    }
}
