/*
 * Shows the alarm configurations of one equipment and lets the user leave, retry the device
 * connection or switch to cloud mode. The constructor builds the view model that holds the
 * equipment, device and alarm data. RenderAlarms rebuilds the alarm list from that data, adding an
 * AlarmItem for each visible alarm, and pairs each temperature-probe-out-of-range alarm with the
 * probe-failure alarm on the same data source. Both exit handlers destroy the view model before
 * navigating away, and OnAppearing reloads the view model on every appearance except the first.
 */
using Telneria.Helpers;
using Telneria.Models;
using Telneria.Models.Api;
using Telneria.Models.Api.EquipmentModels;
using Telneria.Pages.Equipment.Settings.Alarms;
using Telneria.Templates.ValbeVan;
using Telneria.ViewModels;
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.Generic;
using System.Reflection.Emit;
using System.Runtime.ExceptionServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Pages.Equipment.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AlarmSettings : ContentPage
    {
        /// <summary>
        /// True from construction until the first OnAppearing, so that first appearance skips
        /// Reload on the freshly built view model.
        /// </summary>
        private bool _isFirstLoad;
        private readonly AlarmSettingsViewModel _model;

        public AlarmSettings(Models.Api.EquipmentModels.Equipment equipment)
        {
            _isFirstLoad = true;
            // The view model receives this page so it can call back into RenderAlarms and
            // ShowCloudModePopup. The binding context is set before InitializeComponent so
            // that the XAML bindings resolve against it from the start.
            BindingContext = _model = new AlarmSettingsViewModel(equipment, this);
            InitializeComponent();

            ContentPageHelper.SetFullScreenMode(this, true);
        }

        void OnBackButtonClicked(object? sender, EventArgs eventArgs)
        {
            // Destroy runs before navigation; this handler goes back one page, while
            // OnCloseProcess does the same teardown but pops the last modal instead.
            CommonHelper.ManageDoubleClick(() =>
            {
                _model.Destroy();
                App.NavigationService.GoBack(1, true);
            });
        }

        void OnCloseProcess(object? sender, EventArgs eventArgs)
        {
            CommonHelper.ManageDoubleClick(() =>
            {
                ((AlarmSettingsViewModel)BindingContext).Destroy();
                App.NavigationService.PopLastModal();
            });
        }

        internal void ShowCloudModePopup()
        {
            // Two-button alert: the first button switches the view model to cloud mode, the second
            // retries with StartConnection, and each closes the popup after calling the view
            // model.
            App.NavigationService.PushPopup(new FancyAlertDialog(
                TranslationHelper.Translate("device_connection_not_established"),
                string.Format(TranslationHelper.Translate("dialog_go_online_disclaimer")),
                CommonHelper.ToInvarianTitleCase(TranslationHelper.Translate("generic_switch_to_cloud")),
                (a, b) =>
                {
                    ((AlarmSettingsViewModel)BindingContext).CloudMode();

                    App.NavigationService.PopPopup(true);
                },
                CommonHelper.ToInvarianTitleCase(TranslationHelper.Translate("generic_retry")),
                (a, b) =>
                {
                    ((AlarmSettingsViewModel)BindingContext).StartConnection();
                    App.NavigationService.PopPopup(true);
                }, false), true);
        }

        internal void RenderAlarms()
        {
            var _ViewModel = (AlarmSettingsViewModel)BindingContext;

            // Clearing first lets RenderAlarms be called again without duplicating items.
            AlarmsContainer.Children.Clear();

            var alarmConfigurationHelper = new AlarmConfigurationHelper(_ViewModel.Equipment.telemetryDeviceInstallation.device.guid,
                                                                        _ViewModel.Backbone, _ViewModel.AlarmTypes);

            // This full list, hidden alarms included, is also what findProbeFailureAlarm searches,
            // so a probe-failure alarm can be paired even when it gets no item of its own.
            var alarms = alarmConfigurationHelper.getAlarms(_ViewModel.DataConfigurationsOfEquipment);
            
            foreach(var alarm in alarms)
            {
                // Alarms whose Visible is false get no item.
                if (alarm.Visible)
                {
                    // The last argument is set only for TEMPERATURE_PROBE_OUT_OF_RANGE alarms: an
                    // out-of-range alarm on data source X gets the probe-failure alarm on X, or
                    // null if there is none; every other alarm type gets null.
                    AlarmsContainer.Children.Add(new AlarmItem(new AlarmConfigurationItemViewModel(_ViewModel.BleDevice,
                                                                                                   _ViewModel.Equipment.telemetryDeviceInstallation.device.guid,
                                                                                                   _ViewModel.Equipment.core.guid,
                                                                                                   alarm,
                                                                                                   (
                                                                                                    alarm.SourceAlarmTypeGuid == AlarmType.TEMPERATURE_PROBE_OUT_OF_RANGE ?
                                                                                                    findProbeFailureAlarm(alarm.DataSource, alarms) :
                                                                                                    null
                                                                                                   )
                                                                                     )
                          ));
                }
            }
        }

        /// <summary>
        /// Linear scan comparing data source guid and alarm type; the first match in list order
        /// wins if several exist, and null is returned when none matches.
        /// </summary>
        private AlarmConfig? findProbeFailureAlarm(Models.Api.Configuration.DataSource dataSource, LinkedList<AlarmConfig> alarmConfigs)
        {
            foreach (var alarmConfig in alarmConfigs)
            {
                if (alarmConfig.DataSource.guid == dataSource.guid && alarmConfig.SourceAlarmTypeGuid == AlarmType.TEMPERATURE_PROBE_FAILURE)
                {
                    return alarmConfig;
                }
            }

            return null;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (_isFirstLoad)
            {
                // Cleared here so every later appearance, such as returning from another page,
                // calls Reload.
                _isFirstLoad = false;

                return;
            }

            ((AlarmSettingsViewModel)BindingContext).Reload();
        }
    }
}
