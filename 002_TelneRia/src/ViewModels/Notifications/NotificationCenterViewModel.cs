/*
 * Backs the notification list. Load reads the stored notifications from the local database, and
 * Loading is true while it runs. Selecting an entry opens an alarm notification page for it.
 * HasNotifications is derived from the list, so the Notifications setter also raises its change
 * notice.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Telneria.Helpers;
using Telneria.Models.Database;
using Telneria.Pages.NotificationsCenter;
using Telneria.Services.Data.RestApi;
using Telneria.Services.Notifications.NotificationTypes;
using Xamarin.Essentials;
using Xamarin.Forms;
using Notification = Telneria.Models.Database.Notification;

namespace Telneria.ViewModels.Notifications
{
    public class NotificationCenterViewModel : BaseViewModel
    {
        private bool _loading = true;
        private List<Notification> _notifications = new List<Notification>();

        public bool Loading
        {
            get => _loading; 
            set => SetValue(ref _loading, value);
        }

        public List<Notification> Notifications
        {
            get => _notifications; 
            set
            {
                SetValue(ref _notifications, value);
                OnPropertyChanged("HasNotifications");
            }
        }

        public bool HasNotifications => Notifications.Count > 0;


        public async Task Load()
        {
            Loading = true;
            Notifications = await App.Database.GetNotifications();
            Loading = false;
        }

        public void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            CommonHelper.ManageDoubleClick(() =>
            {
                // A cleared selection arrives as null. That case, and any notification without an
                // alarm guid, opens nothing.
                if (e.SelectedItem == null) return;  
                
                var notification = (Notification) e.SelectedItem;
                if (notification.AlarmGuid == null) return;

                // Builds the alarm data from the logged-in user's name and the stored alarm,
                // location and equipment guids. It wraps that data in a view model and a
                // NotificationPage, and passes false through to NavigateAsync.
                App.NavigationService.NavigateAsync(new NotificationPage(new AlarmNotificationViewModel(
                        new AlarmNotificationData(Services.Data.RestApi.network.Authenticator.Get().LoggedUser.username,
                            notification.AlarmGuid, notification.LocationGuid, notification.EquipmentGuid))), false);
            });      
           
        }
    }
}
