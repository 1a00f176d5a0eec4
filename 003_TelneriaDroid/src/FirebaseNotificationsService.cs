/*
 * Handles Firebase Cloud Messaging data messages on Android and turns alarm messages into local
 * notifications. OnMessageReceived drops messages whose data is empty or lacks the title, body,
 * username or type key. It then asks UnsubscribeDeviceIfNeed whether the message belongs to
 * someone other than the cached logged-in user. If so, it unsubscribes from the originating topic
 * and stops. Only a type resolved to Alarm reaches AndroidNotificationManager.NotifyAlarm, and
 * other types are logged as errors.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Android.App;
using Android.Util;
using Firebase.Messaging;
using Telneria.Droid.Notifications;
using Telneria.Services.Data;
using Telneria.Services.Notifications;
using Console = System.Console;
using NotificationTypeUtils = Telneria.Services.Notifications.NotificationTypeUtils;
using RestApi = Telneria.Services.Data.RestApi;
using Color = Android.Graphics.Color;

namespace Telneria.Droid
{
    /// <summary>
    /// The service registration and the Firebase messaging intent filter let the Firebase SDK
    /// deliver incoming messages and new tokens to this class.
    /// </summary>
    [Service]
    [IntentFilter(new[] {"com.google.firebase.MESSAGING_EVENT"})]
    public class FirebaseNotificationsService : FirebaseMessagingService
    {
        private const string Tag = "FirebaseNotificationsService";

        public override void OnMessageReceived(RemoteMessage remoteMessage)
        {
            if (remoteMessage.GetNotification() != null)
                Log.Debug(Tag, "Message Notification Body: " + remoteMessage.GetNotification().Body);

            var messageData = remoteMessage.Data;

            if (messageData.Count <= 0)
            {
                Log.Warn(Tag, "Received notification without data.");
                return;
            }

            Log.Debug(Tag, "Message data payload: " + messageData);

            // Each of the four keys must exist in the data, and the first missing one ends
            // handling.
            if (!IsPresentNonNull(messageData, NotificationKeys.Title)
                || !IsPresentNonNull(messageData, NotificationKeys.Body)
                || !IsPresentNonNull(messageData, NotificationKeys.Username)
                || !IsPresentNonNull(messageData, NotificationKeys.Type))
            {
                Log.Debug(Tag, "Ignoring notification because of missing information");
                return;
            }

            var notificationManager = new AndroidNotificationManager(this);
            // A true result means no user is logged in or the username differs, so the message is
            // dropped.
            if (UnsubscribeDeviceIfNeed(remoteMessage, messageData, notificationManager))
                return;

            var type = NotificationTypeUtils.NotificationType.GetNotificationType(messageData);

            // A null type ends handling without logging anything.
            if (type == null) return;

            if (type == NotificationType.Alarm)
                notificationManager.NotifyAlarm(messageData, remoteMessage.SentTime);
            else
                Log.Error(Tag, "Unsupported message type");
        }

        // Checks only that the key exists. The value read into content is not inspected.
        private bool IsPresentNonNull(System.Collections.Generic.IDictionary<string, string> messageData, string key)
        {
            string content = "";

            if (messageData.TryGetValue(key, out content))
                return true;

            Log.Warn(Tag, "Received notification without " + key + ".");

            return false;
        }

        private bool UnsubscribeDeviceIfNeed([NotNull] RemoteMessage remoteMessage,
            [NotNull] System.Collections.Generic.IDictionary<string, string> messageData,
            [NotNull] AndroidNotificationManager notificationManager)
        {
            var cachedUser = RestApi.network.Authenticator.UnsafeGet().LoggedUser;

            
            // Usernames must match exactly, including case, or the device is treated as belonging
            // to someone else.
            if (cachedUser == null || messageData[NotificationKeys.Username] != cachedUser.username)
            {
                string from = remoteMessage.From;
                if (from != "" && from.StartsWith("/topics/"))
                {

                    try
                    {
                        // From "/topics/" plus an id, the prefix is stripped and the remainder
                        // parsed as a UUID before unsubscribing from it.
                        var guid = Java.Util.UUID.FromString(from.Replace("/topics/", ""));
                        Log.Debug(Tag,
                            $"Unsubscribing from topic {guid} because {messageData[NotificationKeys.Username]} doesn't exist!");
                        notificationManager.UnsubscribeFromTopic(guid.ToString());
                    }
                    catch (ArgumentException e)
                    {
                        // An ArgumentException here is printed and then rethrown out of
                        // OnMessageReceived.
                        Console.WriteLine(e);
                        throw;
                    }
                }

                // Returns true even when From held no topic and nothing was unsubscribed, so the
                // caller still drops the message.
                return true;
            }

            return false;
        }

        public override void OnNewToken(string token)
        {
            base.OnNewToken(token);
            // The new token is only acknowledged on the console; it is not stored or sent anywhere
            // here.
            Console.WriteLine("TOKEN received");
        }
    }
}
