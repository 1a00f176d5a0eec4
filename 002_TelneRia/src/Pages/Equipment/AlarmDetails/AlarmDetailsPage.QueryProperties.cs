using System;
using Telneria.Components;
using Telneria.ViewModels;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Telneria.Api;
using Telneria.Layout;
using Xamarin.CommunityToolkit.UI.Views;

namespace Telneria.Pages.Equipment.AlarmDetails
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [QueryProperty(nameof(Email), "email")]
    [QueryProperty(nameof(Code), "code")]
    [QueryProperty(nameof(Alarm), "alarm")]
    [QueryProperty(nameof(Type), "type")]
    public partial class AlarmDetailsPage : ContentPage
    {
    }
}
