namespace Telneria.Services.Notifications.NotificationTypes
{
    /// <summary>What a push notification carries, by kind (an alarm, ...).</summary>
    public abstract class NotificationData
    {
    }
}
