using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Telneria.Helpers;
using Telneria.Interfaces;
using Telneria.Models.Api.DeviceModels;
using Telneria.Models.Api.EquipmentModels;
using Telneria.Models.Api.LocationsModels;
using Telneria.Pages.AssociationProcess.EquipmentStep;
using Telneria.Services.Data.RestApi;
using Telneria.Services.Data.RestApi.network;
using Telneria.Services.Permissions;
using Xamarin.Forms;

namespace Telneria.ViewModels.AssociationProcess
{
    /// <summary>
    /// Equipment step of the association process: the user picks existing equipment (or creates
    /// one); the equipment is placed in the chosen location and the device installed in it before
    /// the process moves on.
    /// </summary>
    public class EquipmentStepViewModel : EquipmentViewModel, IResultHandler<EquipmentCore>
    {
        public static string TAG = nameof(EquipmentStepViewModel);

        private EquipmentCore _equipment;
        private bool _saving;
        private bool _isClickEnabled = true;

        public EquipmentStepViewModel(IProcess process, TelemetryDeviceCore device, LocationCore location,
            List<EquipmentCore> associatedEquipments)
        {
            Process = process;
            Device = device;
            LocationCore = location;
            AssociatedEquipments = associatedEquipments ?? new List<EquipmentCore>();
            modelsGroupByType = new List<KeyValuePair<EquipmentModel, List<EquipmentModel>>>();

            // The equipment the device is already in is offered apart (see the page), dummies are
            // never offered, and a customer sees only its own equipment or the location owner's.
            eqFilter.equipmentsToHide = new List<EquipmentCore>(AssociatedEquipments);
            eqFilter.hideDummies = true;
            eqFilter.DestinationLocationOwnerGuid = location?.dataOwnerGuid;
            eqFilter.LoggedUserOwnerGuid = Authenticator.Get().LoggedUser.company.IsCustomerOriented()
                ? Authenticator.Get().LoggedUser.company.guid
                : null;

            SearchEquipment(string.Empty, false, true, getRequestId());
        }

        public IProcess Process { get; set; }

        public EquipmentStepPage EquipmentStepPage { get; set; }

        public TelemetryDeviceCore Device { get; set; }

        /// <summary>
        /// Location the equipment goes to (set to the equipment's own when one is found by code).
        /// </summary>
        public LocationCore LocationCore { get; set; }

        /// <summary>
        /// Equipment the device is installed in at the start of the step.
        /// </summary>
        public List<EquipmentCore> AssociatedEquipments { get; set; }

        /// <summary>
        /// Equipment models that can be created, grouped by type: the key is the first model of the
        /// type (its type name and image stand for the type).
        /// </summary>
        public List<KeyValuePair<EquipmentModel, List<EquipmentModel>>> modelsGroupByType { get; set; }

        public bool CanCreateEquipment =>
            PermissionsService.Devices.HasPermissionForAssociation && modelsGroupByType.Count > 0;

        /// <summary>
        /// True while the equipment is being installed; the list is hidden meanwhile.
        /// </summary>
        public bool Saving
        {
            get => _saving;
            set => SetValue(ref _saving, value);
        }

        public EquipmentCore GetResult() => _equipment;

        /// <summary>
        /// Loads the non-dummy equipment models and groups them by type for the creation page.
        /// </summary>
        public async Task LoadEquipmentModels()
        {
            var response = await ApiRepository.GetEquipmentModels();
            modelsGroupByType.Clear();
            if (response.Response?.list != null)
            {
                foreach (var group in response.Response.list.Where(m => !m.dummy).GroupBy(m => m.typeGuid ?? m.type))
                {
                    var models = group.ToList();
                    modelsGroupByType.Add(new KeyValuePair<EquipmentModel, List<EquipmentModel>>(models[0], models));
                }
            }

            OnPropertyChanged(nameof(CanCreateEquipment));
        }

        /// <summary>
        /// Picking a row of the list takes that equipment.
        /// </summary>
        public new void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            if (args.SelectedItem is EquipmentWithNews item)
            {
                CommonHelper.ManageDoubleClick(async () => await SetResult(item.equipment.core));
            }
        }

        /// <summary>
        /// Opens the creation (or search by code) of equipment.
        /// </summary>
        public async void AddEquipment()
        {
            await App.NavigationService.NavigateAsync(new CreateEquipmentStepPage(this), true);
        }

        /// <summary>
        /// Puts equipment just created at the top of the list.
        /// </summary>
        public void AddEquipment(Equipment equipment)
        {
            EquipmentList.Insert(0, new EquipmentWithNews(equipment, null));
            NoEquipment = false;
        }

        /// <summary>
        /// Places the equipment in the chosen location (when it is elsewhere), installs the device
        /// in it, then moves the process on; on failure the step stays with an error.
        /// </summary>
        public async Task SetResult(EquipmentCore result)
        {
            if (result == null || !_isClickEnabled)
            {
                return;
            }

            _isClickEnabled = false;
            Saving = true;
            Error = null;
            HasError = false;
            _equipment = result;

            bool installed = true;
            if (Process is AssociationProcessViewModel.BaseProcess baseProcess)
            {
                installed = await Install(baseProcess);
            }

            Saving = false;
            _isClickEnabled = true;

            if (!installed)
            {
                Error = TranslationHelper.Translate("generic_error");
                HasError = true;
                return;
            }

            await Process.Next(TAG);
        }

        private async Task<bool> Install(AssociationProcessViewModel.BaseProcess process)
        {
            var location = process.Parent.LocationStepViewModel?.GetResult();
            var equipmentResponse = await ApiRepository.GetEquipment(_equipment.guid);
            if (equipmentResponse.Response == null)
            {
                return false;
            }

            string currentLocationGuid = equipmentResponse.Response.equipmentInstallation?.plant?.location?.guid;
            if (location != null && !location.guid.Equals(currentLocationGuid))
            {
                if (!await process.InstallEquipmentInLocation())
                {
                    return false;
                }
            }

            var installations = process.Parent.DeviceStepViewModel.GetResult().DeviceInstallations;
            bool alreadyInstalled = installations != null &&
                installations.Any(i => i.equipment != null && _equipment.guid.Equals(i.equipment.guid));
            if (!alreadyInstalled)
            {
                return await process.InstallDeviceInEquipment();
            }

            return true;
        }
    }
}
