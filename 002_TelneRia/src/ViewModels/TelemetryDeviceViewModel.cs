/*
 * Presents a telemetry device as a dashboard widget: it exposes presence, logo and fixed title,
 * icon and colour, loads the device's subscription plan, and opens the input-configuration page on
 * tap. TappedCommand is created only in the constructor, and only when the device model is
 * configurable, so other devices have a null command. LoadDeviceSubscriptionAsync sets
 * ServiceInstance, which in turn drives HasNotActivePlan.
 */
using Telneria.Services.Data.RestApi;
using Xamarin.Forms;
using Telneria.Helpers;
using Telneria.Models.Api.DeviceModels;
using Telneria.Models.Api.Subscriptions;
using Telneria.Pages.InputConfiguration;
using Telneria.Services.Permissions;
using System.Threading.Tasks;

namespace Telneria.ViewModels
{
    public class TelemetryDeviceViewModel : DeviceViewModel
    {
        Command _tappedCommand;

        private ServiceInstance serviceInstance;
        private TelemetryDeviceCore telemetryDeviceCore;
        public string EquipmentGuid = string.Empty;

        public TelemetryDeviceViewModel(TelemetryDeviceCore telemetryDeviceCore, string equipmentGuid)
        {
            this.EquipmentGuid = equipmentGuid;
            this.TelemetryDeviceCore = telemetryDeviceCore;
            // This check reads TelemetryDeviceCore, so it must come after that assignment.
            // Assigning a different device later neither creates nor removes the command.
            if (this.TelemetryDeviceCoreModelConfigurable == true)
                this.TappedCommand = new Command(TelemetryDeviceTapped);
        }

        public Command TappedCommand
        {
            get => _tappedCommand;
            set => SetValue(ref _tappedCommand, value);
        }

        public string WidgetTitle
        {
            get => TranslationHelper.Translate("generic_telemetry_device").ToUpper();
        }

        public ServiceInstance ServiceInstance
        {
            get => serviceInstance;
            set
            {
                SetValue(ref serviceInstance, value);
                // HasNotActivePlan is computed from ServiceInstance, so bound views must be told
                // it changed too.
                OnPropertyChanged(nameof(HasNotActivePlan));
            }
        }

        public string WidgetIcon
        {
            get => "ic_network_status_widget";
        }

        public Color? WidgetIconColor
        {
            get => Color.FromHex("#102C54");
            private set
            {
            }
        }

        public bool IsDevicePresent { get => TelemetryDeviceCore != null; }

        public bool TelemetryDeviceCoreModelConfigurable
        {
            get
            {
                return TelemetryDeviceCore != null && TelemetryDeviceCore.model.configurable;
            }
        }

        public TelemetryDeviceCore TelemetryDeviceCore
        {
            get => telemetryDeviceCore;
            set => SetValue(ref telemetryDeviceCore, value);
        }

        public string Logo
        {
            get
            {
                // Returns an empty string rather than null when there is no device or no logo, so
                // image bindings always receive a string.
                if (TelemetryDeviceCore == null || TelemetryDeviceCore.model.logo == null)
                {
                    return "";
                }
                return TelemetryDeviceCore.model.logo;
            }
        }

        public bool HasNotActivePlan
        {
            // Also true before LoadDeviceSubscriptionAsync has completed, because ServiceInstance
            // is still null then.
            get => ServiceInstance == null || !ServiceInstance.HasPlan;
        }

        /// <summary>
        /// When the response is null, nothing is set and no error is exposed, so ServiceInstance
        /// keeps any earlier value.
        /// </summary>
        public async Task LoadDeviceSubscriptionAsync()
        {
            if (telemetryDeviceCore == null)
            {
                return;
            }

            var result = await ApiRepository.GetSubscriptionDevicePlans(telemetryDeviceCore.guid);
            if (result.Response != null)
            {
                ServiceInstance = result.Response;
            }
        }

        public void TelemetryDeviceTapped()
        {
            // The navigation runs inside CommonHelper.ManageDoubleClick and only when the
            // permission check passes; NavigateAsync is started without being awaited.
            CommonHelper.ManageDoubleClick(() =>
            {
                if (PermissionsService.PermitsAccessEquipmentListAlarms)
                {
                    var page = new InputConfigurationPage(this);
                    App.NavigationService.NavigateAsync(page, true);
                }
            });
        }
    }
}
