/*
 * Shows one alarm in a popup, with the page itself as binding source for the alarm and a derived
 * severity label. The label is found by comparing the alarm type's severity with three known
 * severity guids. The button handler closes the popup and then opens the details page for the same
 * alarm's guid.
 */
using System;
using Rg.Plugins.Popup.Pages;
using Telneria.Models.Api;
using Telneria.Pages.Equipment.AlarmDetails;
using Telneria.Pages.Equipment.AlarmsList;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Pages.Equipment.BigChart
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AlarmInformationsPopup : PopupPage
    {
        private Alarm _alarm;

        public Alarm Alarm
        {
            get => _alarm;
            set
            {
                _alarm = value;
                // Passing null raises change for every property, so AlarmSeverityString is read
                // again along with Alarm.
                OnPropertyChanged(null);
            }
        }

        public string AlarmSeverityString
        {
            get
            {
                // Reading this needs Alarm and its type to be set.
                if (Alarm.type.severity == AlarmsFiltersViewModel.AlarmSeverity.Urgent.guid)
                {
                    return AlarmsFiltersViewModel.AlarmSeverity.Urgent.name;
                }                
                else if (Alarm.type.severity == AlarmsFiltersViewModel.AlarmSeverity.High.guid)
                {
                    return AlarmsFiltersViewModel.AlarmSeverity.High.name;
                }                
                else if (Alarm.type.severity == AlarmsFiltersViewModel.AlarmSeverity.Warning.guid)
                {
                    return AlarmsFiltersViewModel.AlarmSeverity.Warning.name;
                }

                // A severity that matches none of the three guids gives an empty label.
                return "";
            }
        }

        public AlarmInformationsPopup(Alarm alarm)
        {
            // The page binds to itself, so the XAML binds to Alarm and AlarmSeverityString on this
            // instance.
            BindingContext = this;
            Alarm = alarm;
            InitializeComponent();
        }

        private async void GalmevexButton_OnOnTap(object sender, EventArgs e)
        { 
            // The popup is closed before the details page is pushed.
            await App.NavigationService.PopPopup();
            await App.NavigationService.NavigateAsync(new AlarmDetailsPage(_alarm.guid));
        }
    }
}
