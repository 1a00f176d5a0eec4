using Telneria.Helpers;
using Telneria.Models.Api;
using Telneria.Services;
using Telneria.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Pages.Equipment.AlarmDetails
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AlarmDetailsPage : ContentPage
    {
    }
}
