using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Styles
{
    /// <summary>
    /// The app's colours and styles, merged into App's resources; code that builds views reads
    /// them from SharedInstance.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GeneralDevicesStyle : ResourceDictionary
    {
        public GeneralDevicesStyle()
        {
            InitializeComponent();
        }

        public static GeneralDevicesStyle SharedInstance { get; } = new GeneralDevicesStyle();

        public Style GetStyle(string key) => (Style)this[key];
    }
}
