namespace Telneria.Services.Notifications
{
    /// <summary>What a push notification is about, from its "type" field.</summary>
    public enum NotificationType
    {
        ALARM,
        DEVICES_POSITION,

        /// <summary>The Android start's name for ALARM.</summary>
        Alarm = ALARM
    }
}
