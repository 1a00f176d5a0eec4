/*
 * Shows a table of average, minimum and maximum readings for a chosen time granularity and
 * interval, and offers a report export button. Appearing, picker changes, the custom-range
 * calendar and returning from the configuration editor all lead to FetchData. FetchData needs a
 * granularity and an interval start and end on the view model, waits for the records, then on the
 * main thread rebuilds the header and row grids and the bounds label. While scrolling, the table
 * header moves between two stacks and its date label follows the scroll position. The legend panel
 * opens and closes with an animation, and _isAnimating blocks taps while it runs.
 */
using Telneria.Helpers;
using Telneria.Templates.ValbeVan;
using Telneria.ViewModels.EquipmentPageVM.Haccp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Pages.Equipment.HaccpDetails
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HaccpDetailsPage : ContentPage
    {
        /// <summary>
        /// Kept in a field so the export lambda can switch the button between its loading and ready
        /// states.
        /// </summary>
        private readonly Telneria.GraphicElements.ExpandableBottomPanelButton _btn;

        private readonly HaccpDetailsViewModel _model;

        /// <summary>
        /// Set while the legend height animation runs and cleared in its finished callback; while
        /// it is set, OnLegendOpened ignores taps.
        /// </summary>
        private bool _isAnimating = false;
        /// <summary>
        /// Flipped at the end of every tap on the legend that is not ignored.
        /// </summary>
        private bool _isLegendOpen = false;
        private HaccpDetailsLegend _legend;

        public HaccpDetailsPage(HaccpDetailsViewModel model)
        {
            BindingContext = _model = model;
            InitializeComponent();
            TimePicker.SelectedIndex = 0;
            GranularityPicker.SelectedIndex = 0;

            var csvString = TranslationHelper.Translate("generic_export_excell");
            _btn = new GraphicElements.ExpandableBottomPanelButton(
                new GraphicElements.StatedFloatingActionButton((ImageSource)"ic_excel", async (_, __) =>
                {
                    // The lambda reads _btn when the button is clicked, and by then the
                    // constructor has assigned it.
                    _btn.Button.SetLoading();
                    // Uses the same granularity key and interval bounds that FetchData passes to
                    // the view model.
                    await _model.OnReportRequested(_model.SelectedTimeGranularity.Key,
                        _model.SelectedTimeIntervalStart.Value, _model.SelectedTimeIntervalEnd.Value);
                    _btn.Button.SetReady();
                    BaseLayout.Children.Add(new SnackBar("Download completed!", 2000));
                }), csvString
            );
            BottomPanel.Buttons = new[] { _btn };
        }

        protected override async void OnAppearing()
        {
            await FetchData();
            base.OnAppearing();
        }

        private async Task FetchData()
        {
            // If any of the three selections is missing, nothing is fetched and the table keeps
            // what it already shows.
            if (_model.SelectedTimeGranularity?.Key != null
                && _model.SelectedTimeIntervalStart != null
                && _model.SelectedTimeIntervalEnd != null)
            {
                _model.SetLoading();
                var records =
                    await _model.FetchData(_model.SelectedTimeGranularity.Key, _model.SelectedTimeIntervalStart.Value,
                        _model.SelectedTimeIntervalEnd.Value);
                // Keeps the loading state for one more second after the records arrive, before the
                // table is redrawn.
                await Task.Delay(1000);
                // Grid changes run on the main thread in this order: clear, header, rows, bounds
                // label, and only then SetSuccess.
                Device.BeginInvokeOnMainThread(() => {
                    ClearTable();
                    BuildTableHeader();
                    BuildTable(records);
                    SetUpAdditionalInfo();
                    _model.SetSuccess();
                });
            }
        }

        /// <summary>
        /// One grid row per record, plus a separator row each time the grouping part of the date
        /// changes. That part is the month for daily data and the day for hourly data. For example,
        /// hourly records at day 5 23:00 and day 6 00:00 give row 0 "23:00", row 1 with the day-6
        /// date label, and row 2 "0:00".
        /// </summary>
        private void BuildTable(List<HaccpDetailsViewModel.ElaboratedRecord> records)
        {
            // The grids were cleared just before this call, so null records leave the table empty
            // in the error state.
            if (records == null)
            {
                _model.SetError();
                return;
            }
            // i is the grid row index and goes up once per record and once per separator.
            var i = 0;
            int? rangeStart = null;
            foreach (var record in records)
            {
                // The first record sets the header date and the starting group, so no separator
                // appears above it.
                if (i == 0)
                {
                    SetHeaderDate(record.Date);
                    rangeStart = IsDailyGranularitySelected() ? record.Date.Month : record.Date.Day;
                }

                if (rangeStart != (IsDailyGranularitySelected() ? record.Date.Month : record.Date.Day))
                {
                    rangeStart = IsDailyGranularitySelected() ? record.Date.Month : record.Date.Day;
                    RecordsGrid.Children.Add(new HaccpGridLabel(IsDailyGranularitySelected() ? $"{DateUtils.GetStringMonthFromNumber(record.Date.Month)} {record.Date.Year}" : DateUtils.GetFormattedDateString(record.Date)) { FontSize = 20, Margin = new Thickness(0) }, 1, i);
                    i++;
                }
                RecordsGrid.Children.Add(new HaccpGridLabel(IsDailyGranularitySelected() ? $"{record.Date.Day}" : $"{record.Date.Hour}:00"), 0, i);
                // A missing value shows the translated "n/a" text. The average column uses a
                // larger font than min and max.
                RecordsGrid.Children.Add(new HaccpGridLabel((record.Avg != null ? $@"{record.Avg}{record.UnitOfMeasure}" : TranslationHelper.Translate("generic_na")), record.CAvg) { FontSize = 22 }, 1, i);
                RecordsGrid.Children.Add(new HaccpGridLabel(record.Min != null ? $@"{record.Min}{record.UnitOfMeasure}" : TranslationHelper.Translate("generic_na"), record.CMin), 2, i);
                RecordsGrid.Children.Add(new HaccpGridLabel(record.Max != null ? $@"{record.Max}{record.UnitOfMeasure}" : TranslationHelper.Translate("generic_na"), record.CMax), 3, i);
                i++;
            }
        }

        /// <summary>
        /// Header labels all go in row 0. Only the first column title depends on the granularity.
        /// </summary>
        private void BuildTableHeader()
        {
            TableHeaderGrid.Children.Add(new Label { Text = IsDailyGranularitySelected() ? TranslationHelper.Translate("generic_day").ToUpper() : TranslationHelper.Translate("generic_hour").ToUpper(), HorizontalTextAlignment = TextAlignment.Center }, 0, 0);
            TableHeaderGrid.Children.Add(new Label { Text = TranslationHelper.Translate("chart_label_avg"), HorizontalTextAlignment = TextAlignment.Center }, 1, 0);
            TableHeaderGrid.Children.Add(new Label { Text = TranslationHelper.Translate("chart_label_min"), HorizontalTextAlignment = TextAlignment.Center }, 2, 0);
            TableHeaderGrid.Children.Add(new Label { Text = TranslationHelper.Translate("chart_label_max"), HorizontalTextAlignment = TextAlignment.Center }, 3, 0);
        }

        /// <summary>
        /// Both grids are emptied so that a repeated fetch does not stack new labels on top of the
        /// old ones.
        /// </summary>
        private void ClearTable()
        {
            RecordsGrid.Children.Clear();
            TableHeaderGrid.Children.Clear();
        }

        /// <summary>
        /// Uses the same format as the separator rows: month name and year for daily data, a
        /// formatted date for hourly data.
        /// </summary>
        private void SetHeaderDate(DateTime date)
        {
            TableHeaderDateLabel.Text = IsDailyGranularitySelected() ? DateUtils.GetStringMonthFromNumber(date.Month) + $" {date.Year}" : DateUtils.GetFormattedDateString(date);
        }

        private void SetUpAdditionalInfo()
        {
            var tempUom = AppSettingsHelper.TemperatureUnitOfMeasureText;
            // The minimum and maximum from the configuration pass through the Celsius conversion
            // helper. The format string receives four arguments: min, unit, max, unit.
            _model.BoundsLabel = string.Format(TranslationHelper.Translate("generic_range_with_label"), AppSettingsHelper.GetTemperatureValueFromCelsius(_model.Configuration.minTemperature), tempUom, AppSettingsHelper.GetTemperatureValueFromCelsius(_model.Configuration.maxTemperature), tempUom);
        }

        private void OnTimeGranularityChanged(object sender, EventArgs args)
        {
            // FetchData is started without being awaited, and it is skipped while the view model
            // is still loading.
            if ((sender as Picker)?.SelectedItem as HaccpDetailsViewModel.GranularityPickerValue == null) { return; }
            if (!_model.IsLoading) { FetchData(); }
        }

        private async void OnTimeIntervalChanged(object sender, EventArgs eventArgs)
        {
            var pickerValue = (sender as Picker)?.SelectedItem as HaccpDetailsViewModel.TimeIntervalPickerValue;
            if (pickerValue == null) { return; }
            if (!_model.IsLoading)
            {
                // A null date means the selected entry has no preset interval, so the calendar
                // opens for a custom range. Otherwise the preset is applied by its code and the
                // data is fetched again.
                var date = HaccpDetailsViewModel.FromTimeIntervalPickerValueToDateTime(pickerValue); if (date == null) { ShowCalendar(); }
                else
                {
                    _model.CustomDatePeriodSelected = false;
                    _model.ChangeTimeInterval(pickerValue.Code, date.Value);
                    FetchData();
                }
            }
        }

        private async void ShowCalendar()
        {
            // The range calendar is limited to the view model's minimum and maximum custom dates,
            // and its cancel action only closes the popup.
            await App.NavigationService.PushPopup(new GalmevexCalendar(_model.MinCustomDateTime, _model.MaxCustomDateTime, TranslationHelper.Translate("select_date_interval"), OnCustomDateSelected, async () => await App.NavigationService.PopPopup(), GalmevexCalendar.GalmevexCalendarType.RANGE));
        }

        private async void OnCustomDateSelected((DateTime, DateTime?) dates)
        {
            // The flag is set even when no end date was picked. In that case the method returns
            // without changing the interval or fetching.
            _model.CustomDatePeriodSelected = true;
            await App.NavigationService.PopPopup();
            var (startDate, endDate) = dates;
            if (endDate == null) { return; }
            // Code -1 marks a custom interval, as opposed to the preset codes coming from the
            // picker.
            _model.ChangeTimeInterval(-1, startDate, endDate);
            FetchData();
        }

        private void OnEditCustomPeriodTapped(object sender, EventArgs args)
        {
            ShowCalendar();
        }

        private void OnScrolled(object sender, ScrolledEventArgs e)
        {
            // The threshold is the pickers height + 25 + the legend button height, plus the
            // custom-range layout height + 5 when that layout is in use. With 100, 40 and no
            // custom range it is 165. Beyond that, the header moves into the overlapping stack.
            if (e.ScrollY > PickersStack.Height + 25 + LegendButtonLayout.Height +
                           ((_model.CustomDatePeriodSelected) ? CustomDateIntervalLayout.Height + 5 : 0))
            {
                OverlappingHeaderStack.Children.Add(TableHeaderStack);
            }
            else
            {
                HeaderPlaceHolderStack.Children.Add(TableHeaderStack);
            }

            // Converts the scroll offset into a proportional index in _model.Records. For example,
            // ScrollY 500, 40 records and a content height of 2000 give index 10.
            var actualScrollPosition = (int)((e.ScrollY * _model.Records?.Count) / ((ScrollView)sender).ContentSize.Height);
            // Out-of-range indices are clamped to the last record, and negative ones skip the
            // header update.
            if (actualScrollPosition >= _model.Records?.Count)
            {
                actualScrollPosition = _model.Records.Count - 1;
            }
            if (actualScrollPosition >= 0)
            {
                SetHeaderDate(_model.Records[actualScrollPosition].Date);
            }
        }

        private void OnLegendOpened(object sender, EventArgs eventArgs)
        {
            if (_isAnimating) { return; }
            // Each accepted tap turns the arrow a further 180 degrees from where it is.
            ArrowLegend.RelRotateTo(180, 200);
            if (!_isLegendOpen)
            {
                _isAnimating = true;
                // Grows the legend by 230 over 500 ms and fades in a legend built from the report
                // configuration that matches the first record's configurationId.
                new Animation(
                    v => LegendLayout.HeightRequest = v,
                    LegendLayout.Height, LegendLayout.Height + 230).Commit(
                    this, "legendAnimation",
                    length: 500,
                    finished: (a, b) =>
                    {
                        _isAnimating = false;
                    });
                _legend = new HaccpDetailsLegend(_model.Report?.configurations[_model.Report?.records[0]?.configurationId.ToString()]) { Opacity = 0 };
                LegendLayout.Children.Add(_legend);
                _legend.FadeTo(1, 500);
            }
            else
            {
                _isAnimating = true;
                // Shrinks the legend to zero height. The fade-out starts, but the legend's
                // children are cleared right away.
                new Animation(
                    v => LegendLayout.HeightRequest = v,
                    LegendLayout.Height, 0).Commit(
                    this, "legendAnimation",
                    length: 500,
                    finished: (a, b) =>
                    {
                        _isAnimating = false;
                    });
                _legend.FadeTo(0, 500);
                LegendLayout.Children.Clear();
            }

            _isLegendOpen = !_isLegendOpen;
        }

        /// <summary>
        /// Hourly layout is used whenever the granularity is unset or is anything other than DAILY.
        /// </summary>
        private bool IsDailyGranularitySelected() => 
            _model.SelectedTimeGranularity != null && _model.SelectedTimeGranularity.Key == DateUtils.TimeGranularity.DAILY;

        private void OnEditClicked(object sender, EventArgs eventArgs)
        {
            CommonHelper.ManageDoubleClick(() =>
            {
                var viewModel = new HaccpConfigurationViewModel(_model.Equipment, _model.DiagnosticType);
                // After the configuration page saves, its callback reloads the configuration and
                // then fetches the table again with the new bounds.
                var haccpConfigurationPage = new Telneria.Pages.Equipment.HaccpConfiguration.HaccpConfigurationPage(viewModel, _model.Configuration, new Helpers.Callback(async () =>
                {
                    await _model.UpdateConfiguration();
                    await FetchData();
                }));
                App.NavigationService.NavigateAsync(haccpConfigurationPage);
            });
        }
    }
}
