/*
 * Builds an equipment page's device tab from a view model it creates itself. Init must run after
 * construction: it marks loading and passes the view model the telemetry device core, the
 * equipment guid and the equipment. Each render method clears its container before adding widgets.
 * Without a telemetry device, Init empties the containers and returns early. Otherwise it awaits
 * the subscription load, renders the device, subscription and option widgets, and marks success.
 */
using Telneria.Services.Data.RestApi.network;
using Telneria.ViewModels.EquipmentPageVM.Tabs;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Telneria.Pages.Equipment.Widget;
using Telneria.ViewModels;
using Syncfusion.SfNumericTextBox.XForms;
using Telneria.Services.Data.RestApi;

namespace Telneria.Pages.Equipment.Tabs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EquipmentDeviceTab : ContentView
    {
        private readonly EquipmentDeviceTabViewModel _deviceModel;

        private EquipmentTabbedPage _page;

        public EquipmentDeviceTab()
        {
            // The same instance is the binding context and the field the render methods read.
            this.BindingContext = _deviceModel = new EquipmentDeviceTabViewModel();
            this.InitializeComponent();
        }

        public async Task Init(EquipmentTabbedPage page)
        {
            this._page = page;
            _deviceModel.SetLoading();
            // Core is read only when a device exists, so LoadData gets null otherwise.
            var telemetryDeviceInstance = page._viewModel.HasTelemetryDevice ? page._viewModel.TelemetryDevice.Core : null;
            _deviceModel.LoadData(telemetryDeviceInstance, page.GetEquipment().core.guid, page._viewModel.Equipment);
            if (!page._viewModel.HasTelemetryDevice) {
                TelemetryDeviceStack.Children.Clear();
                TelemetrySetupStatus.Children.Clear();
                TelemetrySubscription.Children.Clear();
                Options.Children.Clear();
                _deviceModel.SetSuccess();
                RenderTelemetryDevice();
                return;
            }

            // Customer-oriented users skip setup status, so that container keeps its earlier
            // contents.
            if (!Authenticator.Get().LoggedUser.isCustomerOriented) {
                RenderTelemetrySetupStatus();
            }
            // Awaited so that ServiceInstance is loaded before RenderTelemetrySubscription checks
            // it.
            await _deviceModel.TelemetryDeviceViewModel.LoadDeviceSubscriptionAsync();

            RenderTelemetryDevice();
            RenderTelemetrySubscription();

            Options.Children.Clear();
            if(page._viewModel.HasTelemetryDevice) Options.Children.Add(new Widget.DeviceOperationsWidget(page.GetEquipment(), page));

            _deviceModel.SetSuccess();
        }

        public void RenderTelemetrySetupStatus()
        {
            TelemetrySetupStatus.Children.Clear();
            // Reads _page, so it only works after Init has stored the page.
            TelemetrySetupStatus.Children.Add(new TelemetrySetupStatusWidget(_page.GetEquipment().equipmentInstallation.plant.guid));
        }

        public void RenderTelemetryDevice()
        {
            TelemetryDeviceStack.Children.Clear();
            if (_deviceModel.TelemetryDeviceViewModel == null) return;
            var deviceWidget = new TelemetryDeviceWidget(_deviceModel.TelemetryDeviceViewModel);

            TelemetryDeviceStack.Children.Add(deviceWidget);
        }

        public void RenderTelemetrySubscription() {
            TelemetrySubscription.Children.Clear();
            if (_deviceModel.TelemetryDeviceViewModel == null || _deviceModel.TelemetryDeviceViewModel.ServiceInstance == null) return;

            var serviceInstance = this._deviceModel.TelemetryDeviceViewModel.ServiceInstance;

            var widget = new SubscriptionStatusWidget(new SubscriptionStatusWidgetViewModel(serviceInstance));

            TelemetrySubscription.Children.Add(widget);
            // Reached only with a service instance; otherwise the page's IoT alarm is left
            // unchanged.
            this._page.SetIotAlarm(serviceInstance.HasProblem);
        }
    }
}
