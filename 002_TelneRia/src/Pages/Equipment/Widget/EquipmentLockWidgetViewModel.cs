using System.Collections.Generic;
using System.Threading.Tasks;
using Telneria.Helpers;
using Telneria.Interfaces;
using Telneria.Models.Api.EquipmentModels;
using Telneria.Services.Data.RestApi;
using Telneria.Services.Permissions;
using Telneria.ViewModels;

namespace Telneria.Pages.Equipment.Widget
{
    /// <summary>
    /// The lock state of an equipment: shown to users who may see it, changed (lock with a reason,
    /// unlock) by users who may edit it.
    /// </summary>
    public class EquipmentLockWidgetViewModel : StatedUiElement
    {
        private EquipmentLock _equipmentLock;
        private List<LockReason> _reasons = new List<LockReason>();

        public EquipmentLockWidgetViewModel(Models.Api.EquipmentModels.Equipment equipment)
        {
            Equipment = equipment;
        }

        public Models.Api.EquipmentModels.Equipment Equipment { get; }

        /// <summary>
        /// The lock as last loaded; null until loaded or when it could not be.
        /// </summary>
        public EquipmentLock EquipmentLock
        {
            get => _equipmentLock;
            set
            {
                SetValue(ref _equipmentLock, value);
                OnPropertyChanged(nameof(IsLocked));
                OnPropertyChanged(nameof(StatusText));
                OnPropertyChanged(nameof(ReasonText));
            }
        }

        public List<LockReason> Reasons
        {
            get => _reasons;
            set => SetValue(ref _reasons, value);
        }

        public bool IsLocked => EquipmentLock != null && EquipmentLock.locked;

        public bool CanEdit => PermissionsService.Equipment.HasPermissionToEditLockStatus;

        public string WidgetTitle => TranslationHelper.Translate("equipment_lock_title").ToUpper();

        public string StatusText => TranslationHelper.Translate(IsLocked ? "equipment_lock_locked" : "equipment_lock_unlocked");

        public string ReasonText => IsLocked ? EquipmentLock.reason?.name : string.Empty;

        /// <summary>
        /// Loads the lock state and, for users who may edit it, the reasons to choose from.
        /// </summary>
        public async Task LoadData()
        {
            SetLoading();
            var response = await ApiRepository.GetEquipmentLock(Equipment.core.guid);
            if (response.Response == null)
            {
                SetError();
                return;
            }

            EquipmentLock = response.Response;
            if (CanEdit)
            {
                var reasons = await ApiRepository.GetEquipmentLockReasons();
                if (reasons.Response != null)
                {
                    Reasons = reasons.Response.list;
                }
            }

            SetSuccess();
        }

        /// <summary>
        /// Locks the equipment for the reason; true when the server accepted it.
        /// </summary>
        public async Task<bool> Lock(LockReason reason)
        {
            if (!CanEdit || reason == null)
            {
                return false;
            }

            var response = await ApiRepository.LockEquipment(Equipment.core.guid, reason.guid);
            if (response.Error != null)
            {
                return false;
            }

            EquipmentLock = response.Response ?? new EquipmentLock { locked = true, reason = reason };
            return true;
        }

        /// <summary>
        /// Unlocks the equipment; true when the server accepted it.
        /// </summary>
        public async Task<bool> Unlock()
        {
            if (!CanEdit)
            {
                return false;
            }

            var response = await ApiRepository.UnlockEquipment(Equipment.core.guid);
            if (response.Error != null)
            {
                return false;
            }

            EquipmentLock = response.Response ?? new EquipmentLock { locked = false };
            return true;
        }
    }
}
