using Plugin.BLE.Abstractions;
using Telneria.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Pages.InputConfiguration
{
    public partial class InputConfigurationPage : ContentPage
    {
    }
}
