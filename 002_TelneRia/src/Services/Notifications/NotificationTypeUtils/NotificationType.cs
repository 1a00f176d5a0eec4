/*
 * Turns the "type" entry of a notification's data into the Notifications.NotificationType enum.
 * Only the upper-case names ALARM and DEVICES_POSITION are recognised, and any other name is
 * logged and reported as null.
 */
using System;
using System.Collections.Generic;

namespace Telneria.Services.Notifications.NotificationTypeUtils
{
    public static class NotificationType
    {
        private const string Tag = "NotificationTypeUtils.NotificationType";

        public static Notifications.NotificationType? GetNotificationType(IDictionary<string, string> messageData)
        {
            try
            {
                // The value is upper-cased before matching, so "alarm" and "Alarm" both map to
                // ALARM. A missing "type" key throws KeyNotFoundException, which is not an
                // ArgumentException, so it is not caught here and reaches the caller.
                return FromStringToNotificationType(messageData[NotificationKeys.Type].ToUpper());
            }
            catch (ArgumentException e)
            {
                Console.WriteLine($"{Tag} {e}");
                // Unknown type names come back as null rather than as an exception.
                return null;
            }
        }

        public static Notifications.NotificationType FromStringToNotificationType(string type)
        {

            switch (type)
            {
                case "ALARM":
                    return Notifications.NotificationType.ALARM;
                case "DEVICES_POSITION":
                    return Notifications.NotificationType.DEVICES_POSITION;
                default:
                    throw new ArgumentException("Unknown notification type : " + type);
            }
        }
    }
}
