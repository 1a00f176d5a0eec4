/*
 * Coordinates the pages for moving equipment to a new location, routing on the tag each step
 * passes to Next. No tag opens the options page, the options tags open the location search, the
 * location tag opens the confirmation page, and the movement tag closes the modal. It holds the
 * state the steps share: target equipment, old and new location, and the share-device and move-all
 * choices. The first page opens as a modal and later pages are pushed inside it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Telneria.Annotations;
using Telneria.Interfaces;
using Telneria.Models.Api;
using Telneria.Models.Api.EquipmentModels;
using Telneria.Models.Api.LocationsModels;
using Telneria.Pages.LocationMovement;
using Telneria.Pages.AssociationProcess.LocationStep;
using Telneria.ViewModels.AssociationProcess;
using Xamarin.Forms;

namespace Telneria.ViewModels.LocationMovementProcess {
public class MovementProcessViewModel : IProcess {
    private bool _hasModalStarted;
    private LocationStepViewModel _locationStepViewModel;
    private MovementPageViewModel _movementPageViewModel;
    private MovementOptionsViewModel _optionsViewModel;
    private bool _skipped;

    [CanBeNull]public LocationCore NewLocation { get; set; }
    [NotNull]public LocationCore OldLocation { get; set; }
    public bool ShouldMoveAll { get; set; } 
    public bool ShareDevice { get; set; }
    [NotNull]public Equipment TargetEquipment { get; set; }
    public GeoPosition GeoPositionToShowThanMine { get; set; }

    public MovementProcessViewModel([NotNull]Equipment equipment, GeoPosition geoPositionToMovementProcess = null) {
        TargetEquipment = equipment;
        // Requires the equipment to have an installation with a plant and location.
        OldLocation = equipment.equipmentInstallation.plant.location;
        GeoPositionToShowThanMine = geoPositionToMovementProcess;
    }

    public async Task Next(string tag = null, bool animated = true) {
        if (tag == null) {
            _optionsViewModel = new MovementOptionsViewModel(this);
            await NavigateProcess(new LocationMovementOptionsPage(_optionsViewModel));
        } else if (tag.Equals(MovementOptionsViewModel.Tag) || tag.Equals(MovementOptionsViewModel.SkipTag)) {
            // Remembered so that going back from the location step closes the modal instead.
            _skipped = tag.Equals(MovementOptionsViewModel.SkipTag);
            // Without an options page both choices keep their current values, false by default.
            if (_optionsViewModel != null) {
                ShareDevice = _optionsViewModel.ShareDevice;
                ShouldMoveAll = _optionsViewModel.ShouldMoveAll;
            }
            _locationStepViewModel =
                new LocationStepViewModel(this, null, new List<LocationCore>() {OldLocation});
            // The search with empty text completes before the page is pushed, so the page opens
            // with its results loaded.
            await _locationStepViewModel.SearchLocation(string.Empty, _locationStepViewModel.getRequestId());
            await NavigateProcess(new LocationStepPage(_locationStepViewModel));
        } else if (tag.Equals(LocationStepViewModel.TAG)) {
            // Null when no location step view model exists.
            NewLocation = _locationStepViewModel?.GetResult();
            _movementPageViewModel = new MovementPageViewModel(this);
            await NavigateProcess(new LocationMovementPage(_movementPageViewModel));
        } else if (tag.Equals(MovementPageViewModel.Tag)) {
            await App.NavigationService.PopLastModal();
        } else
            throw new ArgumentException("Invalid Tag (Movement location proc)");
    }

    public async Task Previous(string tag){
        if (tag == LocationStepViewModel.TAG && _skipped) {
            await App.NavigationService.PopLastModal();
            return;
        }
        await App.NavigationService.GoBack();
    }

    public async Task CloseProcess() {
        await App.NavigationService.PopLastModal();
    }

    public async Task NavigateProcess(Page page) {
        // The flag is never reset, so only the first page of this instance is opened as a modal.
        if (!_hasModalStarted) {
            _hasModalStarted = true;
            await App.NavigationService.NavigateModalAsync(page);
            return;
        }
        await App.NavigationService.NavigateAsync(page);
    }
        

    /// <summary>
    /// Does nothing; MovementPageViewModel calls it and then resets its own page state.
    /// </summary>
    public void HandleNetworkError() { }
}
}
