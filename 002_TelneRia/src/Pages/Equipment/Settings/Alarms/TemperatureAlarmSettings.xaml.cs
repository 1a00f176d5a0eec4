/*
 * Code-behind for a temperature alarm settings view that passes taps, switch changes and low/high
 * condition actions to the view model set as its BindingContext. Each handler does nothing unless
 * the BindingContext is that view model type. The view model's Active, MinActive and MaxActive
 * flags decide which call is made.
 */
using Telneria.ViewModels.AlarmsConfiguration;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Pages.Equipment.Settings.Alarms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TemperatureAlarmSettings : ContentView
    {
        public TemperatureAlarmSettings(TemperatureProveAlarmParametersSettingsViewModel viewModel)
        {
            // Set before InitializeComponent so that bindings created from the XAML already have
            // the view model as their source.
            BindingContext = viewModel;

            InitializeComponent();
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            Helpers.CommonHelper.ManageDoubleClick(() =>
            {
                if (!(BindingContext is TemperatureProveAlarmParametersSettingsViewModel viewModel)) return;
                // An inactive alarm is switched on with an explicit true, while an active one goes
                // through the no-argument Toggle.
                if (!viewModel.Active) viewModel.Toggle(true);
                else viewModel.Toggle();
            });
        }

        private void DisableLowerCondition(object sender, EventArgs e)
        {
            if (!(BindingContext is TemperatureProveAlarmParametersSettingsViewModel viewModel)) return;
            if (!viewModel.MinActive) return;
            // Removing the low condition while the high one is off would leave no condition, so
            // the whole alarm is switched off instead.
            if(!viewModel.MaxActive) viewModel.Toggle(false);
            else viewModel.DisableLowCondition();
        }

        private void DisableHighCondition(object sender, EventArgs e)
        {
            if (!(BindingContext is TemperatureProveAlarmParametersSettingsViewModel viewModel)) return;
            if (!viewModel.MaxActive) return;
            // This mirrors the low side: if the low condition is off, the alarm is switched off.
            if (!viewModel.MinActive) viewModel.Toggle(false);
            else viewModel.DisableHighCondition();
        }

        private void EnableLowerCondition(object sender, EventArgs e)
        {
            if (!(BindingContext is TemperatureProveAlarmParametersSettingsViewModel viewModel)) return;
            if (viewModel.MinActive) return;
            viewModel.EnableLowCondition();
        }

        private void EnableHighCondition(object sender, EventArgs e)
        {
            if (!(BindingContext is TemperatureProveAlarmParametersSettingsViewModel viewModel)) return;
            if (viewModel.MaxActive) return;
            viewModel.EnableHighCondition();
        }

        private void Switch_Toggled(object sender, ToggledEventArgs e)
        {
            // e.Value is the switch's new state, passed straight to Toggle.
            if(BindingContext is TemperatureProveAlarmParametersSettingsViewModel viewModel) viewModel.Toggle(e.Value);
        }
    }
}
