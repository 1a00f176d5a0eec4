/*
 * Keeps a snapshot of four filter values (search text, status index, expiration checkbox and date)
 * held in the view model. The constructor takes the first snapshot, Apply refreshes it before
 * applying, and each appearance writes it back. Edits left unapplied are discarded when the page
 * reappears.
 */
using System;
using Telneria.Helpers;
using Telneria.Pages.Settings.User.SubscriptionsGroup;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Pages.Settings.User.SubscriptionsFilters
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubscriptionsFilter : ContentPage
    {
        private DateTime expirationDate;
        private bool isCheckExpirationdate;
        private string searchedText;
        private int selectedStatusIndex;

        public SubscriptionsFilter(SubscriptionsGroupViewModel subscriptionsGroupViewModel)
        {
            BindingContext = ViewModel = new SubscriptionsFilterViewModel(subscriptionsGroupViewModel);
            // Runs before the first OnAppearing so ResetFilters restores the view model's initial
            // values, not field defaults such as a null search text.
            SaveFilters();
            InitializeComponent();
        }

        private SubscriptionsFilterViewModel ViewModel { get; }

        private void OnApplyButtonClicked(object sender, EventArgs e)
        {
            CommonHelper.ManageDoubleClick(
                () =>
                {
                    // Saving before applying makes the applied values the ones restored next time.
                    SaveFilters();
                    ViewModel.ApplyFilters();
                });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            SearchBar.Focus();
            ResetFilters();
        }

        private void ResetFilters()
        {
            ViewModel.SearchBarText = searchedText;
            ViewModel.StatusPickerSelectedIndex = selectedStatusIndex;
            ViewModel.IsExpirationDateChecked = isCheckExpirationdate;
            ViewModel.SelectedDate = expirationDate;
        }

        private void SaveFilters()
        {
            searchedText = ViewModel.SearchBarText;
            selectedStatusIndex = ViewModel.StatusPickerSelectedIndex;
            isCheckExpirationdate = ViewModel.IsExpirationDateChecked;
            expirationDate = ViewModel.SelectedDate;
        }

        private void OnBackButtonPressed(object sender, EventArgs e)
        {
            CommonHelper.ManageDoubleClick(() => { App.NavigationService.GoBack(); });
        }

        protected override bool OnBackButtonPressed()
        {
            OnBackButtonPressed(null, null);
            // Returning true stops the default back handling, so both back paths use the same
            // debounced navigation.
            return true;
        }
    }
}
