/*
 * Page for editing an alarm's parameters: the view model passed in becomes the binding context,
 * and Init picks an editor view based on its concrete type and places it in ParametersContainer.
 * Back, close and next handlers each run their action through CommonHelper.ManageDoubleClick, and
 * next asks the view model to save.
 */
using System;
using Telneria.Helpers;
using Telneria.ViewModels.AlarmsConfiguration;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Pages.Equipment.Settings.Alarms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AlarmParameters : ContentPage
    {
        /// <summary>
        /// True while a save started by the next button is running, so another tap in that time
        /// returns without saving again.
        /// </summary>
        private bool _saving;

        public AlarmParameters(AlarmParametersSettingsViewModel settings)
        {
            // Set before Init runs, because Init reads BindingContext to choose the editor view.
            BindingContext = settings;
            InitializeComponent();
            Init();
            ContentPageHelper.SetFullScreenMode(this, true);
        }

        private void Init()
        {
            // Clearing first means the container holds at most one editor view.
            ParametersContainer.Children.Clear();

            // A view model of neither subtype leaves the container empty.
            if (BindingContext is TemperatureProveAlarmParametersSettingsViewModel)
            {
                ParametersContainer.Children.Add(new TemperatureAlarmSettings(BindingContext as TemperatureProveAlarmParametersSettingsViewModel));
            }
            else if (BindingContext is SwitchAlarmParametersSettingsViewModel)
            {
                ParametersContainer.Children.Add(new SwitchAlarmSettings(BindingContext as SwitchAlarmParametersSettingsViewModel));
            }
        }

        void OnBackButtonClicked(object sender, EventArgs eventArgs)
        {
            CommonHelper.ManageDoubleClick(() =>
            {
                App.NavigationService.GoBack(1, true);
            });
        }

        void OnCloseProcess(object sender, EventArgs eventArgs)
        {
            CommonHelper.ManageDoubleClick(() =>
            {
                App.NavigationService.PopLastModal();
            });
        }

        async void OnNextButtonClicked(object sender, EventArgs eventArgs)
        {
            CommonHelper.ManageDoubleClick(async () =>
            {
                if (_saving)
                {
                    return;
                }

                _saving = true;

                var vm = (BindingContext as AlarmParametersSettingsViewModel);
                await vm.SaveAsync();

                _saving = false;
            });
        }        
    }
}
