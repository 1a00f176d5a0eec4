using System;
using System.Threading.Tasks;
using Telneria.Models.Api;
using Telneria.Services.Data.RestApi.network;

namespace Telneria.Services.Data.RestApi
{
    public static partial class ApiRepository
    {
        #region Alarms

        public static Task<ApiResponse<SimpleList<AlarmType>>> GetAlarmTypes() =>
            ApiService.Get<SimpleList<AlarmType>>(UriGenerator.GetAlarmTypes());

        /// <summary>The equipment's alarms that are open now, or were closed today.</summary>
        public static Task<ApiResponse<PagingList<Alarm>>> GetEquipmentAlarmNow(string guid) =>
            ApiService.Get<PagingList<Alarm>>(UriGenerator.GetEquipmentAlarmNowUrl(guid));

        /// <summary>One page of the equipment's alarms the stored filter keeps, newest first.</summary>
        public static Task<ApiResponse<PagingList<Alarm>>> GetEquipmentAlarms(string guid, string filterGuid, int limit, int offset) =>
            ApiService.Get<PagingList<Alarm>>(UriGenerator.GetEquipmentAlarms(guid, filterGuid, limit, offset));

        /// <summary>Stores the filter; the answer carries its guid.</summary>
        public static Task<ApiResponse<AlarmFilter>> CreateAlarmFilter(AlarmFilter filter) =>
            ApiService.Post<AlarmFilter>(UriGenerator.AlarmsFilter(), filter);

        public static Task<ApiResponse<Alarm>> GetAlarmDetails(string guid) =>
            ApiService.Get<Alarm>(UriGenerator.GetAlarmDetails(guid));

        /// <summary>Closes the open alarm with a note; closeAsFalse: it was a false alarm (ignored).</summary>
        public static Task<ApiResponse<object>> CloseAlarm(string guid, string note, bool closeAsFalse) =>
            ApiService.Delete<object>(UriGenerator.CloseAlarm(guid, note == null ? null : Uri.EscapeDataString(note), closeAsFalse));

        public static Task<ApiResponse<PartialWorkOrder>> PostAlarmWorkOrder(string guid, WorkorderCreator creator) =>
            ApiService.Post<PartialWorkOrder>(UriGenerator.AlarmWorkOrder(guid), creator);

        /// <summary>Changes the alarm's work order, e.g. adds a note ("/activities/-").</summary>
        public static Task<ApiResponse<PartialWorkOrder>> PatchAlarmWorkorder(string guid, JsonPatch patch) =>
            ApiService.Patch<PartialWorkOrder>(UriGenerator.AlarmWorkOrder(guid), patch);

        #endregion
    }
}
