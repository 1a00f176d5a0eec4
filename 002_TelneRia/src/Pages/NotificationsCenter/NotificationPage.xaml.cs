/*
 * Shows a notification whose body depends on the view model's type: an alarm view model gets an
 * AlarmNotificationView, while any other type sends navigation back, and the view model reloads
 * each time the page appears.
 */
using Telneria.ViewModels.Notifications;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Pages.NotificationsCenter
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationPage : ContentPage
    {
        private readonly NotificationViewModel _viewModel;

        public NotificationPage(NotificationViewModel vm)
        {
            BindingContext = vm;
            _viewModel = vm;
            InitializeComponent();
            // This must follow InitializeComponent, which creates NotificationContent.
            InitLayout();
        }

        private void InitLayout()
        {
            NotificationContent.Children.Clear();
            if(_viewModel is AlarmNotificationViewModel)
            {
                NotificationContent.Children.Add(new AlarmNotificationView((AlarmNotificationViewModel)_viewModel));
            }
            else
            {
                App.NavigationService.GoBack();
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _viewModel.Reload();
        }
    }
}
