/*
 * Provides a full-screen Xamarin.Forms page for entering a location during an association or
 * movement process. The page wraps the given step view model in a create view model, which it uses
 * as the binding context. It reloads the address on appearing and when the address entry loses
 * focus. Close, back and map taps pass through a double-click guard before closing the process or
 * navigating.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Telneria.Helpers;
using Telneria.ViewModels.AssociationProcess;
using Telneria.Pages.Locations;
using Telneria.ViewModels.LocationMovementProcess;

namespace Telneria.Pages.AssociationProcess.LocationStep
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreateLocationStepPage : ContentPage
    {
        private readonly CreateLocationStepViewModel createLocationStepViewModel;

        public CreateLocationStepPage(LocationStepViewModel locationStepViewModel)
        {
            BindingContext = createLocationStepViewModel = new CreateLocationStepViewModel(locationStepViewModel);
            InitializeComponent();

            // AddressEntry exists only after InitializeComponent, so this hookup must follow it.
            AddressEntry.OnEntryUnfocusedAction = () => createLocationStepViewModel.LoadAddress();

            ContentPageHelper.SetFullScreenMode(this, true);
        }

        private void OnCloseProcess(object sender, EventArgs e)
        {
            CommonHelper.ManageDoubleClick(async () =>
            {
                // If Process is neither of these two types, the tap does nothing.
                if (createLocationStepViewModel.LocationStepViewModel.Process is AssociationProcessViewModel associationProcessViewModel)
                {
                    await associationProcessViewModel.CloseProcess();
                }
                else if (createLocationStepViewModel.LocationStepViewModel.Process is MovementProcessViewModel movementProcessViewModel)
                {
                    await movementProcessViewModel.CloseProcess();
                }
            });
        }

        protected override void OnAppearing()
        {
            createLocationStepViewModel.LoadAddress();
        }

        private void OnBackButtonPressed(object sender, EventArgs e)
        {
            CommonHelper.ManageDoubleClick(() => App.NavigationService.GoBack(1, true));
        }

        /// <summary>
        /// Returning true stops the platform's default back handling, so the hardware button takes
        /// the same guarded path as the on-screen one.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            OnBackButtonPressed(null, null);
            return true;
        }

        private void OnMapTapped(object sender, EventArgs e)
        {
            // The picker receives the shared step view model, not the create wrapper.
            CommonHelper.ManageDoubleClick(async () => await App.NavigationService.NavigateAsync(new LocationMapPicker(createLocationStepViewModel.LocationStepViewModel), true));
        }
    }
}
