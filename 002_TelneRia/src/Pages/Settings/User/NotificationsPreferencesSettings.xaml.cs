/*
 * Builds a XAML page whose bindings read from a user view model and whose title is a translated
 * string.
 */
using System;
using Telneria.Helpers;
using Telneria.Services;
using Telneria.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Pages.Settings.User
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationsPreferencesSettings : ContentPage
	{
        public NotificationsPreferencesSettings ()
		{
			InitializeComponent ();

			BindingContext = new UserViewModel(UserViewModel.Mode.BASE, null);
			// Swaps the literal two-character backslash-n, not a newline, for a space.
			Title = TranslationHelper.Translate("notifications_preferences").Replace("\\n", " ");
		}
	}
}
