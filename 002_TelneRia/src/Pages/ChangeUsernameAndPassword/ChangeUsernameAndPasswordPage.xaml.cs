using Telneria.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Pages.ChangeUsernameAndPassword
{
    /// <summary>
    /// First login with an account made for the user: a username of their own and a new password
    /// before going on.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangeUsernameAndPasswordPage : ContentPage
    {
        public ChangeUsernameAndPasswordPage()
        {
            InitializeComponent();
            BindingContext = new UserViewModel(UserViewModel.Mode.BASE);
        }

        protected override bool OnBackButtonPressed()
        {
            App.NavigationService.CloseApplication();
            return base.OnBackButtonPressed();
        }
    }
}
