/*
 * Carries the identifiers an alarm notification refers to: the user name, the alarm, and its
 * location and equipment. All are strings filled in by the constructor and can still be changed
 * afterward.
 */
namespace Telneria.Services.Notifications.NotificationTypes
{
    public class AlarmNotificationData : NotificationData
    {
        public AlarmNotificationData(string username, string alarmGuid, string locationGuid, string equipmentGuid)

        {
            Username = username;
            AlarmGuid = alarmGuid;
            LocationGuid = locationGuid;
            EquipmentGuid = equipmentGuid;
        }

        public string Username { get; set; }
        public string AlarmGuid { get; set; }
        public string LocationGuid { get; set; }
        public string EquipmentGuid { get; set; }
    }
}
