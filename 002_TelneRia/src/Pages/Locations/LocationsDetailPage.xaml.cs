using System;
using System.ComponentModel;
using Telneria.Helpers;
using Telneria.Models.Api.LocationsModels;
using Telneria.Pages.Equipment;
using Telneria.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Pages.Locations
{
    /// <summary>
    /// One location: its address and contacts, a static map of it, its equipment (with their news)
    /// and the edit, navigate and delete actions. The callbacks tell the page that opened it of a
    /// deletion or an update.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LocationsDetailPage : ContentPage
    {
        public static string TAG = "LocationsDetailPage";
        private readonly LocationViewModel _viewModel;

        public LocationsDetailPage(Location location, Action<Location> onLocationDeleted,
            Action<Location> onLocationUpdated = null)
        {
            InitializeComponent();
            BindingContext = _viewModel = new LocationViewModel(location, onLocationDeleted, onLocationUpdated);
            // An updated position moves the static map too.
            _viewModel.PropertyChanged += OnViewModelPropertyChanged;
            EquipmentContainer.Content = new EquipmentWithNewsByLocation(location);
        }

        public LocationViewModel ViewModel => _viewModel;

        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(LocationViewModel.Location) && _viewModel.Location?.core?.geoPosition != null)
            {
                _viewModel.SetMapSource(_viewModel.Location.core.geoPosition.latitude,
                    _viewModel.Location.core.geoPosition.longitude);
            }
        }

        private void OnEditClicked(object sender, EventArgs e)
        {
            CommonHelper.ManageDoubleClick(() =>
            {
                // The contacts page edits copies held by the view model; they are reset from the
                // location each time it opens.
                _viewModel.Location = _viewModel.Location;
                _viewModel.ClearErrors();
                App.NavigationService.NavigateAsync(new LocationContactsPage(_viewModel));
            });
        }

        private void OnNavigateTapped(object sender, EventArgs e)
        {
            CommonHelper.ManageDoubleClick(async () =>
            {
                var position = _viewModel.Location.core.geoPosition;
                if (position != null)
                {
                    await GeolocationHelper.LaunchMap(position.latitude, position.longitude);
                }
            });
        }

        private void OnDeleteClicked(object sender, EventArgs e)
        {
            CommonHelper.ManageDoubleClick(async () =>
            {
                var confirmed = await DisplayAlert(
                    TranslationHelper.Translate("generic_delete_location"),
                    TranslationHelper.Translate("generic_delete_location_description"),
                    CommonHelper.ToInvarianTitleCase(TranslationHelper.Translate("generic_yes")),
                    CommonHelper.ToInvarianTitleCase(TranslationHelper.Translate("generic_no")));
                if (!confirmed)
                {
                    return;
                }

                _viewModel.ClearErrors();
                _viewModel.HasError = false;
                _viewModel.IsRefreshing = true;
                // On success the view model tells the opener and goes back.
                var error = await _viewModel.DeleteLocation();
                _viewModel.IsRefreshing = false;
                if (error != null)
                {
                    _viewModel.Error = TranslationHelper.Translate("generic_error");
                    _viewModel.HasError = true;
                }
            });
        }
    }
}
