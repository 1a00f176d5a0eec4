/*
 * Edits alarm filters on a view model that the caller supplies and gets back. The constructor
 * records the original filter parameters before binding. Apply builds the filter and, only if no
 * error results, saves state, passes the view model to the caller's callback and goes back one
 * page. Reset clears the filters in place.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Pages.Equipment.AlarmsList
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AlarmsFiltersPage : ContentPage
    {
        private readonly Action<AlarmsFiltersViewModel> OnCloseAction;

        private readonly AlarmsFiltersViewModel _alarmsFiltersViewModel;

        public AlarmsFiltersPage(Action<AlarmsFiltersViewModel> action, AlarmsFiltersViewModel alarmsFiltersViewModel)
        {
            OnCloseAction = action;
            alarmsFiltersViewModel.SetOriginalFilterParams();
            BindingContext = _alarmsFiltersViewModel = alarmsFiltersViewModel;
            InitializeComponent();
        }

        private async void OnApplyButtonClicked(object sender, EventArgs e)
        {
            await _alarmsFiltersViewModel.CreateFilter();
            // On error the page stays open and the callback is not invoked.
            if(!_alarmsFiltersViewModel.HasError)
            {
                _alarmsFiltersViewModel.SaveState();
                // The callback runs before navigating back.
                OnCloseAction(_alarmsFiltersViewModel);
                App.NavigationService.GoBack(1, true);               
            }
        }

        private void OnResetButtonClicked(object sender, EventArgs e)
        {
            _alarmsFiltersViewModel.ResetFilters();
        }
    }
}
