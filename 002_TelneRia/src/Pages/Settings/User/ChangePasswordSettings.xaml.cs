/*
 * Builds the password settings page, binding a fresh base-mode user view model and setting a
 * translated title.
 */
using System;
using Telneria.Templates;
using Telneria.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.CommunityToolkit.Behaviors;
using Telneria.Helpers;

namespace Telneria.Pages.Settings.User
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangePasswordSettings : ContentPage
    {
        public static string TAG = "ChangePasswordSettings";

        public ChangePasswordSettings()
        {
            InitializeComponent();
            BindingContext = new UserViewModel(UserViewModel.Mode.BASE, null);
            // Literal backslash-n sequences in the translation become spaces, keeping the title on
            // one line.
            Title = TranslationHelper.Translate("generic_reset_password").Replace("\\n", " ");
        }
    }
}
