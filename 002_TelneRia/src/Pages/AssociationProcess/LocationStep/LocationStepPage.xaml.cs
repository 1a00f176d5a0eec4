using System;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Telneria.Helpers;
using Telneria.Models.Api.LocationsModels;
using Telneria.ViewModels.AssociationProcess;
using Telneria.ViewModels.LocationMovementProcess;


namespace Telneria.Pages.AssociationProcess.LocationStep
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LocationStepPage : ContentPage
    {
        private readonly LocationStepViewModel viewModel;

        /// <summary>
        /// Initialize a new instance of <see cref="LocationStepPage"/>.
        /// </summary>
        public LocationStepPage(LocationStepViewModel viewModel)
        {
            BindingContext = this.viewModel = viewModel;
            // The view model keeps this page so it can call back into it, for example to refresh
            // the current location card.
            viewModel.LocationStepPage = this;

            InitializeComponent();

            LocationListView.ItemAppearing += viewModel.OnListItemAppearing;

            LocationListView.ItemSelected += (_, __) =>
            {
                viewModel.OnItemSelected(_, __);

                // Clearing the selection lets the same row be tapped again; otherwise ItemSelected
                // would not fire a second time for an already-selected item.
                LocationListView.SelectedItem = null;
            };

            SetCurrentLocation(viewModel.Location);

            ContentPageHelper.SetFullScreenMode(this, true);
        }

        /// <summary>
        /// Set current location on location card
        /// </summary>
        /// <param name="locationCore">Current location value</param>
        public void SetCurrentLocation(LocationCore locationCore)
        {
            // The card stays hidden for a null location or one whose type is marked dummy, so only
            // a real current location is offered for reuse.
            CurrentLocationLayout.IsVisible = locationCore != null && !locationCore.type.dummy;

            if (CurrentLocationLayout.IsVisible)
            {
                // The card's labels bind to LocationCore members directly, unlike the list rows,
                // which bind through core.
                CurrentLocationLayout.BindingContext = locationCore;

                CurrentLocationLayout.IsVisible = true;
            }
        }

        /// <summary>
        /// Callback trigered when clicking on the location search button
        /// </summary>
        /// <param name="sender">The sender of the action</param>
        /// <param name="e">The event related to the action</param>
        private void OnSearchButtonPressed(object sender, EventArgs e)
            => CommonHelper.ManageDoubleClick(() =>
            {
                viewModel.SearchLocation(SearchBar.Text, viewModel.getRequestId());
            });

        /// <summary>
        /// Callback trigered when clicking on the location add button
        /// </summary>
        /// <param name="sender">The sender of the action</param>
        /// <param name="e">The event related to the action</param>
        private void OnCreateButtonClicked(object sender, EventArgs e)
            => CommonHelper.ManageDoubleClick(async () =>
            {
                // HACK: click event emit multiple times, require specific flow to launch it only one time
                if (!viewModel.IsClickEnabled)
                {
                    return;
                }

                // The flag stays false while AddLocation runs, so repeated click events are
                // dropped until it completes.
                viewModel.IsClickEnabled = false;

                await viewModel.AddLocation();

                viewModel.IsClickEnabled = true;
            });

        /// <inheritdoc />
        protected override bool OnBackButtonPressed()
        {
            // In a movement process without a shared device, the hardware back button closes the
            // whole process and returns true to stop the default pop.
            if (viewModel.Process is MovementProcessViewModel vm)
            {
                if (vm.ShareDevice)
                {
                    return base.OnBackButtonPressed();
                }

                vm.CloseProcess();

                return true;
            }

            return base.OnBackButtonPressed();
        }

        private void OnCloseProcess(object sender, EventArgs e)
            => CommonHelper.ManageDoubleClick(() =>
            {
                viewModel.Process.CloseProcess();
            });

        private void OnBackButtonPressed(object sender, EventArgs e)
            => CommonHelper.ManageDoubleClick(() =>
            {
                viewModel.Process.Previous(LocationStepViewModel.TAG);
            });

        /// <summary>
        /// Action on existing location selected
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event arguments</param>
        private void OnExistingLocationTapped(object sender, EventArgs e)
        	=> CommonHelper.ManageDoubleClick(() =>
	        {
		        // The spinner replaces the list before the result is set, so nothing else can be
		        // picked meanwhile.
		        viewModel.IsAllRefreshing = true;

		        viewModel.SetResult(viewModel.Location);
	        });

        /// <summary>
        /// SearchBar text changed method to perform search
        /// </summary>
        private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Every keystroke starts a search with a new request id, which lets the view model
            // tell the latest search from earlier ones.
            viewModel.SearchLocation(SearchBar.Text, viewModel.getRequestId());
        }
    }
}
