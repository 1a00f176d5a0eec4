using System.Threading.Tasks;
using Telneria.Models.Api;
using Telneria.Models.Api.EquipmentModels;
using Telneria.Services.Data.RestApi.network;

namespace Telneria.Services.Data.RestApi
{
    public static partial class ApiRepository
    {
        #region Equipment lock

        /// <summary>The lock state of the equipment and its reason.</summary>
        public static Task<ApiResponse<EquipmentLock>> GetEquipmentLock(string equipmentGuid) =>
            ApiService.Get<EquipmentLock>(UriGenerator.GetEquipmentLock(equipmentGuid));

        /// <summary>The reasons an equipment can be locked for.</summary>
        public static Task<ApiResponse<SimpleList<LockReason>>> GetEquipmentLockReasons() =>
            ApiService.Get<SimpleList<LockReason>>(UriGenerator.GetEquipmentLockReason());

        /// <summary>Locks the equipment for the given reason.</summary>
        public static Task<ApiResponse<EquipmentLock>> LockEquipment(string equipmentGuid, string reasonGuid) =>
            ApiService.Put<EquipmentLock>(UriGenerator.GetEquipmentLock(equipmentGuid, reasonGuid));

        /// <summary>Removes the lock of the equipment.</summary>
        public static Task<ApiResponse<EquipmentLock>> UnlockEquipment(string equipmentGuid) =>
            ApiService.Delete<EquipmentLock>(UriGenerator.GetEquipmentLock(equipmentGuid));

        #endregion
    }
}
