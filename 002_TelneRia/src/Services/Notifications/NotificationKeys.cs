/*
 * String keys for reading fields out of a notification's message data dictionary; only Title is a
 * compile-time constant, the rest are writable static fields.
 */
using System;
namespace Telneria.Services.Notifications
{
    public static class NotificationKeys
    {
        public const string Title = "title";
        public static string Body = "body";
        public static string Username = "username";
        public static string EquipmentGuid = "equipmentGuid";
        public static string LocationGuid = "locationGuid";
        public static string Type = "type";
        public static string AlarmGuid = "alarmGuid";
        public static string GcmMessageId = "gcm.message_id";
    }
}
