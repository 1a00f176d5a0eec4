/*
 * Code-behind for a page that draws one diagnostic type of one piece of equipment on a large
 * chart, with left/right paging, a date picker, a diagnostic-type picker and alarm markers. Data
 * loading and the loading, success and error state live in the view model. The page only forwards
 * UI events to it and redraws the chart annotations after each data change. OnAppearing runs its
 * setup once, and the IsLoading flag blocks paging and date jumps while a load is in progress.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using DynamicData;
using Telneria.ViewModels.EquipmentPageVM.BigChart;
using Syncfusion.SfChart.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Telneria.Helpers;
using Telneria.Interfaces;
using Telneria.Models.Api;

namespace Telneria.Pages.Equipment.BigChart
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BigChartPage
    {
        private readonly BigChartViewModel _viewModel;
        private readonly ViewModels.DiagnosticTypeAlarmConfig _smallChartDt;
        /// <summary>
        /// Set on the first OnAppearing, so the page does not load again when it reappears, for
        /// example after a popup closes.
        /// </summary>
        private bool _init;

        public BigChartPage(string eqGuid, ViewModels.DiagnosticTypeAlarmConfig diagnosticTypeAlarmConfig, TimeZoneInfo eqTimeZone)
        {
            _smallChartDt = diagnosticTypeAlarmConfig;

            BindingContext = _viewModel = new BigChartViewModel(eqGuid, eqTimeZone);

            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (_init)
                return;

            _init = true;

            _viewModel.SetLoading();

            // Loads data around the current local time; only on success is the small chart's
            // diagnostic type carried over.
            if (await _viewModel.Init(DateTime.Now))
            {
                _viewModel.SetSelectedDiagnosticType(_smallChartDt);


                if (_viewModel.SelectedDiagnosticTypeIndex == 0)
                {
                    // Assigning SelectedIndex raises Picker_OnSelectedIndexChanged when the index
                    // actually changes, and that handler loads the data and draws the annotations.
                    FPicker.SelectedIndex = 0;
                }

                await Task.Delay(500);
                _viewModel.SetSuccess();
            }
            else
            {
                _viewModel.SetError();
            }
        }

        private void OnBackClicked(object sender, EventArgs a)
        {
            App.NavigationService.GoBack(1, true);
        }

        /// <summary>
        /// Returns at once while loading, so repeated arrow taps cannot stack moves; otherwise it
        /// resets pan and zoom before shifting the range.
        /// </summary>
        private async Task PerformMovement(bool left)
        {
            if (_viewModel.IsLoading)
                return;

            _viewModel.SetLoading();

            ZoomBack();

            await _viewModel.Move(left);

            await DrawVerticalAnnotations();

            await Task.Delay(500);
            _viewModel.SetSuccess();
        }
        
        private void ZoomBack()
        {
            PanBehavior.Reset();
        }

        /// <summary>
        /// Rebuilds every annotation from scratch. Alarm markers are added only while alarms are on
        /// and the result is not null, and day markers are always added last.
        /// </summary>
        private async Task DrawVerticalAnnotations()
        {
            Chart.ChartAnnotations.Clear();

            if (_viewModel.AlarmsOn)
            {
                var alarmVerticalLines =
                    await _viewModel.GetAlarmAnnotations();

                if (alarmVerticalLines != null)
                {
                    Chart.ChartAnnotations.AddRange(alarmVerticalLines);
                }
            }

            Chart.ChartAnnotations.AddRange(_viewModel.GetDaysAnnotations());
        }

        private async void OnLeftClicked(object sender, EventArgs e)
        {
            await PerformMovement(true);
        }

        private async void OnRightClicked(object sender, EventArgs e)
        {
            await PerformMovement(false);
        }

        private async void DatePicker_OnDateSelected(object sender, DateChangedEventArgs e)
        {
            if (_viewModel.IsLoading)
                return;

            // A new value on the same day of the same year does not reload, so only a change of
            // calendar day triggers a jump.
            if(e.OldDate.DayOfYear == e.NewDate.DayOfYear && e.OldDate.Year == e.NewDate.Year)
                return;

            await _viewModel.JumpToDate(e.NewDate);
            await DrawVerticalAnnotations();
        }

        private async void Alarms_Toggled(object sender, ToggledEventArgs e)
        {
            // Switching alarms off also clears the alarm type filters; the redraw then reads
            // AlarmsOn to decide whether to draw alarm markers.
            if (!e.Value)
            {
                _viewModel.DisableAlarmTypeFilters();
            }

            await DrawVerticalAnnotations();
        }

        private async void Picker_OnSelectedIndexChanged(object sender, EventArgs e)
        {
            var picker = sender as Picker;

            _viewModel.SetLoading();

            if (picker.SelectedIndex < 0)
                return;

            _viewModel.SelectedDiagnosticTypeIndex = picker.SelectedIndex;

            // Reloads the current date with the newly chosen diagnostic type.
            var success = await _viewModel.JumpToDate(_viewModel.CurrentDate);
            await DrawVerticalAnnotations();

            if (success)
                _viewModel.SetSuccess();
            else
                _viewModel.SetError();
        }

        private void Chart_OnAnnotationClicked(object sender, ChartAnnotationClickedEventArgs e)
        {
            // Only alarm background annotations react to a tap, opening a popup for their alarm.
            if (e.Annotation is AlarmAnnotationBackground annotation)
            {
                App.NavigationService.PushPopup(new AlarmInformationsPopup(annotation.Alarm), true);
            }
        }

        private void OnFilterTapped(object sender, EventArgs e)
        {
            var popup = new AlarmTypesFilterPopUp(_viewModel.AvailableAlarms, _viewModel.AllowedAlarms);

            // Each tap builds a new popup and subscribes this handler to that popup's event.
            popup.OnFilterApplied += PopupOnOnFilterApplied;

            App.NavigationService.PushPopup(popup, true);
        }

        private async void PopupOnOnFilterApplied(object sender, (List<Alarm>, bool) e)
        {
            _viewModel.SetAlarmTypeFilters(e.Item1, e.Item2);
            await DrawVerticalAnnotations();
        }

        private void NumericalAxis_LabelCreated(object sender, ChartAxisLabelEventArgs e)
        {
            // Appends the temperature unit text to every numeric axis label.
            e.LabelContent += AppSettingsHelper.TemperatureUnitOfMeasureText;
        }

        private void XAxis_OnLabelCreated(object sender, ChartAxisLabelEventArgs e)
        {
            // Blanks only labels that read exactly "00:00", so midnight ticks show no text.
            if (e.LabelContent == "00:00")
                e.LabelContent = string.Empty;
        }
    }
}
