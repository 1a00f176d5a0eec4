// Stand-in for the Xamarin.Firebase.Messaging package (com.google.firebase.messaging), which no registry
// here serves and which needs Android and Google Play services: the service base the app derives from, the
// message it receives (a launcher builds one to deliver a push) and the topic calls, which are recorded.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;

namespace Firebase.Messaging
{
    public class FirebaseMessagingService : Android.App.Service
    {
        public virtual void OnMessageReceived(RemoteMessage message) { }
        public virtual void OnNewToken(string token) { }
        public virtual void OnDeletedMessages() { }
    }

    /// <summary>An FCM message. From a Bundle as Android hands it over ("from", "google.sent_time",
    /// "google.message_id", "gcm.notification.title/body", every other key is data) or from the Builder.</summary>
    public sealed class RemoteMessage : Java.Lang.Object
    {
        readonly Notification _notification;

        public RemoteMessage(Bundle bundle)
        {
            var data = new DataMap();
            string title = null, body = null;
            foreach (var key in bundle.KeySet())
            {
                var value = bundle.Get(key);
                switch (key)
                {
                    case "from": From = value as string; break;
                    case "google.to": To = value as string; break;
                    case "google.message_id": MessageId = value as string; break;
                    case "google.sent_time": SentTime = value is long l ? l : Convert.ToInt64(value); break;
                    case "gcm.notification.title": title = value as string; break;
                    case "gcm.notification.body": body = value as string; break;
                    default:
                        if (!key.StartsWith("google.") && !key.StartsWith("gcm.") && key != "collapse_key")
                            data[key] = value?.ToString();
                        break;
                }
            }
            Data = data;
            if (title != null || body != null) _notification = new Notification(title, body);
        }

        public string From { get; }
        public string To { get; }
        public string MessageId { get; }
        /// <summary>Milliseconds since 1970 (UTC).</summary>
        public long SentTime { get; }
        public IDictionary<string, string> Data { get; }
        public Notification GetNotification() => _notification;

        /// <summary>Prints like the Java map it is on Android: {key=value, ...}.</summary>
        sealed class DataMap : Dictionary<string, string>
        {
            public override string ToString() => "{" + string.Join(", ", this.Select(p => p.Key + "=" + p.Value)) + "}";
        }

        public sealed class Notification : Java.Lang.Object
        {
            internal Notification(string title, string body) { Title = title; Body = body; }
            public string Title { get; }
            public string Body { get; }
        }

        public sealed class Builder : Java.Lang.Object
        {
            readonly Bundle _bundle = new Bundle();
            public Builder(string to) { _bundle.PutString("google.to", to); }
            public Builder AddData(string key, string value) { _bundle.PutString(key, value); return this; }
            public Builder SetData(IDictionary<string, string> data) { foreach (var p in data) _bundle.PutString(p.Key, p.Value); return this; }
            public Builder SetMessageId(string messageId) { _bundle.PutString("google.message_id", messageId); return this; }
            public RemoteMessage Build() => new RemoteMessage(_bundle);
        }
    }

    /// <summary>Topic subscriptions are kept in SubscribedTopics (nothing reaches a server).</summary>
    public sealed class FirebaseMessaging : Java.Lang.Object
    {
        readonly HashSet<string> _topics = new HashSet<string>();
        public static FirebaseMessaging Instance { get; } = new FirebaseMessaging();
        public IReadOnlyCollection<string> SubscribedTopics { get { lock (_topics) return _topics.ToList(); } }
        public void SubscribeToTopic(string topic) { lock (_topics) _topics.Add(topic); }
        public void UnsubscribeFromTopic(string topic) { lock (_topics) _topics.Remove(topic); }
    }
}
