/*
 * Page that binds a base-mode UserViewModel, loads the user's data into it and sets a translated
 * title.
 */
using Telneria.Helpers;
using Telneria.ViewModels;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Pages.Settings.User
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PersonalInformationsSettings : ContentPage
    {
        public static string TAG = nameof(PersonalInformationsSettings);

        private bool saving;

        public PersonalInformationsSettings()
        {
            InitializeComponent();

            BindingContext = new UserViewModel(UserViewModel.Mode.BASE, null);
            ((UserViewModel)BindingContext).LoadUserData();
            // The translation may hold a literal backslash-n sequence rather than a real newline,
            // so it is replaced with a space to keep the page title on one line.
            this.Title = TranslationHelper.Translate("generic_change_user_data").Replace("\\n", " ");

        }
    }
}
