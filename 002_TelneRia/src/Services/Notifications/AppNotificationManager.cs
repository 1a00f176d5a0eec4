/*
 * Wraps the platform INotificationManager, resolved through the Xamarin.Forms DependencyService,
 * in a lazily created singleton and builds per-user topic names. The service is resolved only when
 * GetInstance first creates the instance, and the subscribe calls forward topics to it.
 */
using Xamarin.Forms;

namespace Telneria.Services.Notifications
{
    public class AppNotificationManager
    {
        private static AppNotificationManager _instance;
        private static INotificationManager _notificationManager;
        /// <summary>
        /// Format pattern for per-user topics; for example, a userGuid of "abc" gives "/topic/abc".
        /// </summary>
        private const string TopicName = "/topic/{0}";

        private AppNotificationManager()
        {
            _notificationManager = DependencyService.Get<INotificationManager>();
        }

        public static AppNotificationManager GetInstance()
        {
            // The first call creates the instance and resolves the service, and later calls return
            // that same object.
            return _instance ?? (_instance = new AppNotificationManager());
        }

        public string GetTopicFromUser(string userGuid)
        {
            return string.Format(TopicName, userGuid);
        }

        public void SubscribeToTopic(string topic)
        {
            _notificationManager.SubscribeToTopic(topic);
        }

        public void UnsubscribeToTopic(string topic)
        {
            _notificationManager.UnsubscribeFromTopic(topic);
        }
    }
}
