using System.Linq;
using Telneria.Helpers;
using Telneria.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Pages.Settings.AppSettings
{
    /// <summary>
    /// App settings: temperature and distance units (saved with the confirm button) and the
    /// language, which changes as soon as one is chosen.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppSettingsPage : ContentPage
    {
        public AppSettingsPage()
        {
            BindingContext = ViewModel = new AppSettingsViewModel();
            InitializeComponent();

            var current = System.Globalization.CultureInfo.CurrentUICulture.Name;
            LanguagesList.SelectedItem = ViewModel.Languages.FirstOrDefault(l => l.Locale == current);
        }

        public AppSettingsViewModel ViewModel { get; }

        private void OnLanguageSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem is LanguageOption language
                && language.Locale != System.Globalization.CultureInfo.CurrentUICulture.Name)
            {
                TranslationHelper.ChangeLanguage(language);
            }
        }
    }
}
