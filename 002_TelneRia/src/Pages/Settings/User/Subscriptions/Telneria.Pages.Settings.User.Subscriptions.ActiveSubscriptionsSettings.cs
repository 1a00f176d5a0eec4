/*
 * Settings page for active subscriptions: it binds to its own view model, reloads it on every
 * appearance, opens a group page when an entry is picked, and routes both back buttons to one
 * handler.
 */
namespace Telneria.Pages.Settings.User.Subscriptions
{
	[global::Xamarin.Forms.Xaml.XamlCompilation (global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
	public partial class ActiveSubscriptionsSettings : global::Xamarin.Forms.ContentPage
	{
		public ActiveSubscriptionsSettings ()
		{
			// The view model is set before InitializeComponent so the bindings built from XAML
			// have a context from the start.
			BindingContext = this.ViewModel = new ActiveSubscriptionsSettingsViewModel ();
			InitializeComponent ();
			global::Telneria.Helpers.ContentPageHelper.SetFullScreenMode (this, true);
		}
		ActiveSubscriptionsSettingsViewModel ViewModel { get; }
		protected override void OnAppearing ()
		{
			ViewModel.Refresh ();
		}
		void OnBackButtonPressed (object sender, System.EventArgs e)
		{
			global::Telneria.Helpers.CommonHelper.ManageDoubleClick (() => {
				global::Telneria.App.NavigationService.GoBack (1, true);
			});
		}
		protected override bool OnBackButtonPressed ()
		{
			this.OnBackButtonPressed(null, null);
			// Returning true suppresses the default back handling.
			return true;
		}
		void OnSubscriptionGroupSelected(object sender, global::Xamarin.Forms.SelectedItemChangedEventArgs e)
		{
			global::Telneria.Helpers.CommonHelper.ManageDoubleClick (() => {
				if (e.SelectedItem is global::Telneria.Models.Api.Subscription subscriptionGroup)
				{
					global::Telneria.App.NavigationService.NavigateAsync (new global::Telneria.Pages.Settings.User.SubscriptionsGroup.SubscriptionsGroup (subscriptionGroup), true);
				}
				// Clearing the selection lets the same row be picked again; the resulting null
				// selection fails the type check above.
				List.SelectedItem = null;
			});
		}
	}
}
