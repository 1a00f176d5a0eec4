using Telneria.Pages.NotificationsCenter;
using Telneria.Services.Notifications.NotificationTypes;
using Telneria.ViewModels.Notifications;
using Xamarin.Forms;

namespace Telneria
{
    public partial class App
    {
        /// <summary>
        /// Shows what a tapped notification is about (an alarm: the alarm, its equipment and
        /// location) on top of the current page.
        /// </summary>
        public static void OpenNotification(NotificationData notificationData)
        {
            var viewModel = NotificationViewModel.GetNotificationViewModel(notificationData);
            Device.BeginInvokeOnMainThread(async () =>
                await NavigationService.NavigateAsync(new NotificationPage(viewModel), true));
        }
    }
}
