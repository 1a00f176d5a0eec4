using System.ComponentModel;
using System.Globalization;
using System.Threading;
using Telneria.Resources.Strings;

namespace Telneria.Resources.I18n
{
    /// <summary>
    /// The language the app speaks: changing it changes the culture translations are read in, and
    /// tells whoever listens that every translated text changed.
    /// </summary>
    public class LocalizationResourceManager : INotifyPropertyChanged
    {
        public static LocalizationResourceManager Instance { get; } = new LocalizationResourceManager();

        public event PropertyChangedEventHandler PropertyChanged;

        public void SetCulture(CultureInfo culture)
        {
            AppResources.Culture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
        }
    }
}
