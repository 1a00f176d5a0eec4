/*
 * Loads a compiled XAML resource dictionary and also exposes one shared static instance of it for
 * reuse.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Styles
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SmallDevicesStyle : ResourceDictionary
    {
        public SmallDevicesStyle()
        {
            // Fills this dictionary with the resources declared in its XAML.
            InitializeComponent();
              
        }

        public static SmallDevicesStyle SharedInstance { get; } = new SmallDevicesStyle();

    }
}
