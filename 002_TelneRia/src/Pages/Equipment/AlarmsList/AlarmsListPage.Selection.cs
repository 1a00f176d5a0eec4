/*
 * Handles row selection in the alarm list by handing the selection event to the alarm view model,
 * then clearing the list's selection so no row stays highlighted.
 */
using Telneria.Resources;
using Telneria.Shared.MvvmHelpers.Contracts;
using Telneria.Templates.ValbeVan.Interfaces;
using Telneria.Shared;
using Telneria.Models.Api.EquipmentAlarm;
using Telneria.ViewModels;
using Telneria.Shared.MvvmHelpers.Factories.Range;
using Telneria.Shared.MvvmHelpers.Factories.Reactive;
using Syncfusion.SfPullToRefresh.XForms;
using System.Reactive;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Telneria.Shared.MvvmHelpers.Sfcards.ViewModels;
using ImageCircle.Forms.Plugin.Abstractions;
using Newtonsoft.Json;
using System.Security.Cryptography;
using System.Runtime.Serialization.Json;
using Telneria.Models.Api;
using Telneria.Models.Api.TankAlarms;
using Xamarin.Essentials;

namespace Telneria.Pages.Equipment.AlarmsList
{
    public partial class AlarmsListPage
    {
        
        void OnSelection(object obj, SelectedItemChangedEventArgs args)
        {
            // Forwards both the sender and the event args, so the view model can read the chosen
            // alarm from args.SelectedItem.
            _alarmViewModel.OnItemSelectedAsync(obj, args);
            // Clearing the selection lets the same row be tapped again, and raises the selection
            // event once more with a null item.
            AlarmListView.SelectedItem = null;
        }
        
        void OnToggledAsync(object sender, ToggledEventArgs e)
        {
        }
    }
}
