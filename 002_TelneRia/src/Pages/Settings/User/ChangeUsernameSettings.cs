/*
 * Builds a Xamarin.Forms page bound to a UserViewModel in BASE mode, titled with a translated
 * string.
 */
using Telneria.Helpers;
using Telneria.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Pages.Settings.User
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangeUsernameSettings : ContentPage
    {
        public static string TAG = "ChangeUsernameSettings";
        public ChangeUsernameSettings()
        {
            InitializeComponent();
            this.BindingContext = new UserViewModel(UserViewModel.Mode.BASE);
            string translated = TranslationHelper.Translate("generic_change_username");
            // The pattern is a literal backslash followed by n, not a newline, so escaped breaks
            // in the translation become spaces in the title.
            Title = translated.Replace("\\n", " ");
        }
    }
}
