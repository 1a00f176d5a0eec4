/*
 * Login screen bound to a UserViewModel in BASE mode; it resets the view model's lastRequest to -1
 * on each appearance and asks the app to close on back press.
 */
#nullable disable
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Telneria.ViewModels;

namespace Telneria.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class LoginPage : ContentPage
	{
		public LoginPage()
		{
			InitializeComponent();
			BindingContext = new UserViewModel(UserViewModel.Mode.BASE);
			// Runs after InitializeComponent, which creates btnSignUp from the XAML, so the label
			// can be upper-cased here.
			var label = btnSignUp.Text.ToUpper();
			btnSignUp.Text = label;
		}

		protected override void OnAppearing()
		{
			((UserViewModel)BindingContext).lastRequest = -1L;
		}

		protected override bool OnBackButtonPressed()
		{
			// Closes through the app's navigation service before the base back handling runs.
			App.NavigationService.CloseApplication();

			return base.OnBackButtonPressed();
		}
	}
}
