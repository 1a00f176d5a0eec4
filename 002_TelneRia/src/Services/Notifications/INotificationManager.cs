namespace Telneria.Services.Notifications
{
    /// <summary>The platform's push notifications: which topics this phone receives.</summary>
    public interface INotificationManager
    {
        void SubscribeToTopic(string topic);

        void UnsubscribeFromTopic(string topic);
    }
}
