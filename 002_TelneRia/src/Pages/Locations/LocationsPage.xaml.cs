using System;
using Telneria.Helpers;
using Telneria.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Pages.Locations
{
    /// <summary>
    /// The locations of the user: a paged list (40 at a time, with filters) and the map of those
    /// around the phone. A tap on a location opens its detail.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LocationsPage : ContentPage
    {
        public static string TAG = "LocationsPage";
        private readonly LocationViewModel _viewModel;
        private readonly LocationsFiltersViewModel _filtersViewModel;

        public LocationsPage()
        {
            InitializeComponent();
            // List mode: the first page starts loading now.
            BindingContext = _viewModel = new LocationViewModel(null);
            // Created now so the filter choices are loaded by the time the filters page opens.
            _filtersViewModel = new LocationsFiltersViewModel();

            LocationsListView.ItemAppearing += _viewModel.OnListItemAppearing;
            // Clearing the selection lets the same row be tapped again.
            LocationsListView.ItemSelected += (sender, args) =>
            {
                _viewModel.OnItemSelected(sender, args);
                LocationsListView.SelectedItem = null;
            };
        }

        public LocationViewModel ViewModel => _viewModel;

        /// <summary>True while the map, not the list, is shown.</summary>
        public bool IsMapShown => MapContainer.IsVisible;

        private void OnListClicked(object sender, EventArgs e)
        {
            ShowMap(false);
        }

        private void OnMapClicked(object sender, EventArgs e)
        {
            CommonHelper.ManageDoubleClick(() => ShowMap(true));
        }

        /// <summary>The map is built the first time it is shown; it fetches the locations around the phone.</summary>
        public void ShowMap(bool show)
        {
            if (show && MapContainer.Content == null)
            {
                MapContainer.Content = new global::TelneRia.Pages.Locations.LocationMap.LocationMap(_viewModel.MapViewModel);
            }

            MapContainer.IsVisible = show;
            ListLayout.IsVisible = !show;
            FiltersButton.IsEnabled = !show;
        }

        private void OnFiltersClicked(object sender, EventArgs e)
        {
            CommonHelper.ManageDoubleClick(() =>
            {
                App.NavigationService.NavigateAsync(new LocationsFiltersPage(OnFiltersApplied, _filtersViewModel));
            });
        }

        /// <summary>Called by the filters page with the filters applied (or reset): the list starts again.</summary>
        private async void OnFiltersApplied(LocationsFiltersViewModel filters)
        {
            _viewModel.SetFilterAndUpdateLocations(filters);
            FiltersAppliedLabel.IsVisible = filters.HasFilterApplied;
            await _viewModel.ReloadList(_viewModel.getRequestId());
        }
    }
}
