using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Firebase.Messaging;
using Telneria.Services.Notifications;

namespace Telneria.Droid.Notifications
{
    /// <summary>
    /// Android's side of the push notifications: the topics this phone receives, and the alarm
    /// notice whose tap opens the app on that alarm.
    /// </summary>
    public class AndroidNotificationManager : INotificationManager
    {
        private const string ALARMS_CHANNEL = "alarms";

        private readonly Context _context;

        public AndroidNotificationManager() : this(Application.Context)
        {
        }

        public AndroidNotificationManager(Context context)
        {
            _context = context;
        }

        public void SubscribeToTopic(string topic)
        {
            FirebaseMessaging.Instance.SubscribeToTopic(TopicName(topic));
        }

        public void UnsubscribeFromTopic(string topic)
        {
            FirebaseMessaging.Instance.UnsubscribeFromTopic(TopicName(topic));
        }

        /// <summary>
        /// Posts the alarm; its tap brings MainActivity the alarm, user, location and equipment it
        /// is about, as the extras MainActivity reads.
        /// </summary>
        public void NotifyAlarm(IDictionary<string, string> data, long sentTime)
        {
            // Every key read from data must be present; a Dictionary throws on a missing one.
            var alarmGuid = data[NotificationKeys.AlarmGuid];
            var intent = new Intent(_context, typeof(MainActivity));
            intent.AddFlags(ActivityFlags.SingleTop);
            intent.PutExtra("AlarmGuid", alarmGuid);
            intent.PutExtra("Username", data[NotificationKeys.Username]);
            intent.PutExtra("LocationGuid", data[NotificationKeys.LocationGuid]);
            intent.PutExtra("EquipmentGuid", data[NotificationKeys.EquipmentGuid]);
            // The alarm guid's hash is the request code, so each alarm gets its own tap intent.
            // UpdateCurrent gives a repeated alarm its new extras.
            var tap = PendingIntent.GetActivity(_context, alarmGuid.GetHashCode(), intent,
                PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);

            var manager = NotificationManager.FromContext(_context);
            // Notification channels exist only from Android O. Creating one that already exists
            // leaves its settings as they were.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                manager.CreateNotificationChannel(new NotificationChannel(ALARMS_CHANNEL, "Alarms", NotificationImportance.High));

            var notification = new Notification.Builder(_context, ALARMS_CHANNEL)
                .SetContentTitle(data[NotificationKeys.Title])
                .SetContentText(data[NotificationKeys.Body])
                .SetSmallIcon(Resource.Drawable.ic_alarm_bell)
                .SetWhen(sentTime)
                .SetAutoCancel(true)
                .SetContentIntent(tap)
                .Build();
            // The same id as the tap intent: a repeated alarm replaces its own notice, and two
            // guids with equal hashes share one.
            manager.Notify(alarmGuid.GetHashCode(), notification);

            // The save is not awaited, so the notice is shown whether or not it succeeds, and its
            // failure is not seen here.
            _ = App.Database.SaveNotification(new Models.Database.Notification
            {
                Username = data[NotificationKeys.Username],
                Title = data[NotificationKeys.Title],
                Text = data[NotificationKeys.Body],
                ReceivedOn = System.DateTimeOffset.FromUnixTimeMilliseconds(sentTime).UtcDateTime,
                AlarmGuid = alarmGuid,
                LocationGuid = data[NotificationKeys.LocationGuid],
                EquipmentGuid = data[NotificationKeys.EquipmentGuid]
            });
        }

        /// <summary>Topic names cannot hold '/': "/topic/&lt;user guid&gt;" is sent as the guid.</summary>
        private static string TopicName(string topic) => topic.Substring(topic.LastIndexOf('/') + 1);
    }
}
