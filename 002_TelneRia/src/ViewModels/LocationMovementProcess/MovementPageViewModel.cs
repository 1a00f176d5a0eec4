/*
 * Drives the confirmation page of a location movement, showing the old and new location taken from
 * the shared process and, on Next, sending the REST calls that move equipment. FetchEquipments
 * must complete first: it decides which equipment moves and, for a shared device, caches the
 * device guid and its installations. Next then either uninstalls the shared device from the target
 * and moves the target alone, moves all linked equipment in one request, or moves each listed
 * equipment in parallel. Errors go to the process and reset the page state for a retry, while
 * success hands control back to the process with this Tag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dasync.Collections;
using Telneria.Annotations;
using Telneria.Helpers;
using Telneria.Interfaces;
using Telneria.Models.Api.DeviceModels;
using Telneria.Models.Api.EquipmentModels;
using Telneria.Services.Data.RestApi;
using Telneria.Services.Data.RestApi.network;

namespace Telneria.ViewModels.LocationMovementProcess {
public class MovementPageViewModel {
    /// <summary>
    /// MovementProcessViewModel.Next matches this tag to close the whole flow.
    /// </summary>
    public const string Tag = "LocationMovementPageViewModel";
    [NotNull]private readonly MovementProcessViewModel _process;
    /// <summary>
    /// Set by FetchEquipments only when the device is shared.
    /// </summary>
    [CanBeNull]private string _deviceGuid;

    [CanBeNull]
    private List<TelemetryDeviceInstallation> _deviceInstallations;
    [NotNull]public string OldLocationName { get; }
    [NotNull]public string OldLocationAddress { get; }
    [NotNull]public string NewLocationName { get; }
    [NotNull]public string NewLocationAddress { get; }
    [NotNull]public PageState CurrentPageState { get; }

    [CanBeNull]
    public List<EquipmentCore> Equipments { get; set; }

    /// <summary>
    /// Requires the process's NewLocation to be set, since its name and address are read here.
    /// </summary>
    public MovementPageViewModel([NotNull] MovementProcessViewModel process) {
        _process = process;
        OldLocationName = _process.OldLocation.BaseDisplayName;
        OldLocationAddress = _process.OldLocation.address.fullAddress;
        NewLocationName = _process.NewLocation.BaseDisplayName;
        NewLocationAddress = _process.NewLocation.address.fullAddress;
        CurrentPageState = new PageState();
    }

    public async void Next() {
        CurrentPageState.SetLoading();

        // The loading state stays for at least one second before any request is sent.
        await Task.Delay(1000);

        if(_process.ShareDevice && !_process.ShouldMoveAll) {
            // Without cached device data this returns with the page still in its loading state.
            if (_deviceGuid == null || _deviceInstallations == null) return;

            // Single throws unless exactly one installation belongs to the target equipment.
            var telemetryDeviceInstallationGuid = _deviceInstallations
                .Where(installation => installation.equipment.guid.Equals(_process.TargetEquipment.core.guid))
                .Select(installation => installation.guid).Single();
                
            var response =
                await ApiRepository.UninstallDevice(_deviceGuid, telemetryDeviceInstallationGuid);
            
            if (response.Error != null) {
                _process.HandleNetworkError();
                HandleNetworkError();
                return;
            }
        }

        if (_process.ShareDevice && _process.ShouldMoveAll) {
            // One request with moveLinked set moves the target together with its linked equipment.
            var moveResponse = await ApiRepository.PutEquipmentInstallation(_process.TargetEquipment.core.guid, new EquipmentInstallationCreation() {
                installationDate = DateUtils.ToIso8601Zoned(DateTime.Now),
                locationGuid = _process.NewLocation?.guid,
                moveLinked = true
            });
            if (moveResponse.Error != null) {
                _process.HandleNetworkError();
                HandleNetworkError();
                return;
            }
        } else {
            // Equipments comes from FetchEquipments, which must have completed before Next; the
            // PUTs run in parallel and any failed response stops the flow.
            var moveFailed = false;
            // When the device is not shared, Equipments holds only the target, so this sends a
            // single request.
            await Equipments.ParallelForEachAsync(async equipment => {
                var moveResponse = await ApiRepository.PutEquipmentInstallation(equipment.guid, new EquipmentInstallationCreation() {
                    installationDate = DateUtils.ToIso8601Zoned(DateTime.Now),
                    locationGuid = _process.NewLocation.guid,
                    moveLinked = false
                });
                if (moveResponse.Error != null) moveFailed = true;
            }, CancellationToken.None);
            if (moveFailed) {
                _process.HandleNetworkError();
                HandleNetworkError();
                return;
            }
        }
        
        // Reached only when every request succeeded, so the flow closes.
        CurrentPageState.SetSuccess();
        _process.Next(Tag);
    }

    /// <summary>
    /// Without a shared device, only the target's core is listed and nothing is fetched. With one,
    /// the device is fetched by guid: with ShouldMoveAll, a device installed on three equipment
    /// yields their three cores; otherwise only the target's core.
    /// </summary>
    public async Task FetchEquipments() {
        if(!_process.ShareDevice) {
            Equipments = new List<EquipmentCore>() {_process.TargetEquipment.core};
            return;
        }
            
        await Task.Run(async () => {
                _deviceGuid = _process.TargetEquipment.telemetryDeviceInstallation.device.guid;
                ApiResponse<TelemetryDevice> response = await ApiRepository.GetDeviceByGuid(_deviceGuid);
            
                if (response.Error == null) {
                    _deviceInstallations = response.Response.DeviceInstallations;
                    Equipments = _process.ShouldMoveAll ? response.Response.DeviceInstallations
                        .Select(installation => installation.equipment).ToList() : new List<EquipmentCore>() {
                        _process.TargetEquipment.core
                    };
                } else {
                    // Equipments keeps its earlier value, which is null on a first failed call.
                    _process.HandleNetworkError();
                    HandleNetworkError();
                }
            });
    }

    /// <summary>
    /// The page has no error view, so it shows again and Next can be tapped again.
    /// </summary>
    private void HandleNetworkError() {
        CurrentPageState.SetSuccess();
    }

    /// <summary>
    /// Empty subclass used only for its inherited loading and success states.
    /// </summary>
    public class PageState : StatedUiElement { }
}
}
