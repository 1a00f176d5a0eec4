/*
 * Shows the operations available for one equipment item in a list, hides itself when there are
 * none, and opens the device tests page when that row is tapped.
 */
using System;
using System.Linq;
using Telneria.Interfaces;
using Telneria.Models.Api.EquipmentModels;
using Telneria.Pages.DeviceTests;
using Telneria.ViewModels.EquipmentPageVM.Widgets;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Pages.Equipment.Widget
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceOperationsWidget : ContentView
    {
        readonly DeviceOperationsViewModel _model;

        public DeviceOperationsWidget(Telneria.Models.Api.EquipmentModels.Equipment equipment, IEquipmentTabPageCommunicator page)
        {
            BindingContext = _model = new DeviceOperationsViewModel(equipment, page);
            InitializeComponent();
            if (!_model.Options.Any())
            {
                IsVisible = false;
            }
        }

        async void ListView_OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection lets the same row be tapped again; the re-raised event
            // carries a null item, which fails the comparison below.
            List.SelectedItem = null;
            if ((string) e.SelectedItem == _model.DeviceTests)
            {
                var telemetryDeviceCore = _model.Equipment.GetTelemetryDeviceCore();
                // Without a telemetry device core, tapping the row does nothing.
                if(telemetryDeviceCore != null) await App.NavigationService.NavigateAsync(new DeviceTestsPage(telemetryDeviceCore), true);
            }
        }
    }
}
