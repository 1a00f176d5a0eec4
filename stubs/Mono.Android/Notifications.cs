// Stand-in for Android's notifications (Mono.Android; there is no Android here): the notification
// shade is a list, a notification's tap (its PendingIntent) delivers the intent to the running
// activity of that type (SingleTop: OnNewIntent) or launches it.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Content;

namespace Android.App
{
    public enum NotificationImportance
    {
        Default = 3,
        High = 4
    }

    [Flags]
    public enum PendingIntentFlags
    {
        Immutable = 67108864,
        UpdateCurrent = 134217728,
        OneShot = 1073741824
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; }
        public string Description { get; set; }
    }

    public class Notification : Java.Lang.Object
    {
        public string ChannelId { get; private set; }
        public string ContentTitle { get; private set; }
        public string ContentText { get; private set; }
        public int SmallIcon { get; private set; }
        public long When { get; private set; }
        public bool AutoCancel { get; private set; }
        public PendingIntent ContentIntent { get; private set; }

        public class Builder
        {
            private readonly Notification _notification = new Notification();

            public Builder(Context context, string channelId)
            {
                _notification.ChannelId = channelId;
            }

            public Builder SetContentTitle(string title) { _notification.ContentTitle = title; return this; }
            public Builder SetContentText(string text) { _notification.ContentText = text; return this; }
            public Builder SetSmallIcon(int icon) { _notification.SmallIcon = icon; return this; }
            public Builder SetWhen(long when) { _notification.When = when; return this; }
            public Builder SetAutoCancel(bool autoCancel) { _notification.AutoCancel = autoCancel; return this; }
            public Builder SetContentIntent(PendingIntent intent) { _notification.ContentIntent = intent; return this; }
            public Notification Build() => _notification;
        }
    }

    public class NotificationManager : Java.Lang.Object
    {
        private static readonly NotificationManager Instance = new NotificationManager();
        private static readonly Dictionary<string, NotificationChannel> Channels = new Dictionary<string, NotificationChannel>();
        private static readonly List<KeyValuePair<int, Notification>> Shade = new List<KeyValuePair<int, Notification>>();

        public static NotificationManager FromContext(Context context) => Instance;

        /// <summary>The notifications shown, oldest first, each with its id.</summary>
        public static IReadOnlyList<KeyValuePair<int, Notification>> Posted
        {
            get { lock (Shade) return Shade.ToArray(); }
        }

        public static event Action<int, Notification> NotificationPosted;

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            lock (Channels) Channels[channel.Id] = channel;
        }

        public void Notify(int id, Notification notification)
        {
            lock (Shade)
            {
                Shade.RemoveAll(n => n.Key == id);
                Shade.Add(new KeyValuePair<int, Notification>(id, notification));
            }
            Console.WriteLine($"[screen] notification: \"{notification.ContentTitle}\" \"{notification.ContentText}\"");
            NotificationPosted?.Invoke(id, notification);
        }

        public void Cancel(int id)
        {
            lock (Shade) Shade.RemoveAll(n => n.Key == id);
        }

        /// <summary>The user taps the notification: its intent is sent, and an auto-cancel one goes.</summary>
        public static Task Tap(int id)
        {
            Notification notification;
            lock (Shade)
            {
                var index = Shade.FindIndex(n => n.Key == id);
                if (index < 0)
                    throw new InvalidOperationException($"No notification {id}");
                notification = Shade[index].Value;
                if (notification.AutoCancel)
                    Shade.RemoveAt(index);
            }
            return notification.ContentIntent?.SendAsync() ?? Task.CompletedTask;
        }
    }

    public class PendingIntent : Java.Lang.Object
    {
        private PendingIntent(Intent intent)
        {
            Intent = intent;
        }

        public Intent Intent { get; }

        /// <summary>
        /// The request code and flags are ignored, so each call wraps its own copy of the intent.
        /// On Android they decide whether an existing PendingIntent is reused or updated.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
            => new PendingIntent(new Intent(intent));

        public void Send() => _ = SendAsync();

        /// <summary>To the running activity of the intent's type (OnNewIntent), else a new one.</summary>
        public Task SendAsync()
        {
            Activity running;
            lock (Activity.Running)
                running = Activity.Running.FindLast(a => a.GetType() == Intent.Component);
            // Any running instance of the component's type gets the intent through OnNewIntent,
            // whatever its LaunchMode or the intent's flags. On Android a standard activity
            // without such flags would get a new instance instead.
            if (running != null)
                return AndroidHost.DeliverNewIntentAsync(running, Intent);

            return AndroidHost.InvokeAsync(() =>
            {
                var activity = (Activity)Activator.CreateInstance(Intent.Component);
                activity.Intent = Intent;
                activity.PerformCreate(null);
                activity.PerformStart();
                activity.PerformResume();
            });
        }
    }
}
