/*
 * Common base for notification view models, each with a title and load and reload steps. The
 * factory maps alarm notification data to AlarmNotificationViewModel and throws
 * NotSupportedException for any other data type.
 */
using System;
using Telneria.Services.Notifications.NotificationTypes;
using Telneria.Templates.ValbeVan;

namespace Telneria.ViewModels.Notifications
{
    public abstract class NotificationViewModel : BaseViewModel
    {
        public abstract string Title { get; set; }

        public abstract void Load();

        public abstract void Reload();

        public static NotificationViewModel GetNotificationViewModel(NotificationData data)
        {
            if (data is AlarmNotificationData alarmData) return new AlarmNotificationViewModel(alarmData);
            throw new NotSupportedException();
        }
    }
}
