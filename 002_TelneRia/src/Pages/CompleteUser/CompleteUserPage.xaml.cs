using Telneria.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Pages.CompleteUser
{
    /// <summary>
    /// The personal data an account lacks (name, surname), asked for before going on.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CompleteUserPage : ContentPage
    {
        public CompleteUserPage()
        {
            InitializeComponent();
            var viewModel = new UserViewModel(UserViewModel.Mode.BASE);
            viewModel.LoadUserData();
            BindingContext = viewModel;
        }

        protected override bool OnBackButtonPressed()
        {
            App.NavigationService.CloseApplication();
            return base.OnBackButtonPressed();
        }
    }
}
