/*
 * Builds a probe's HACCP report for the period and granularity chosen in its pickers, and can
 * export that report to a spreadsheet. The constructor fills both pickers and starts on hourly
 * readings over the last 24 hours. FetchData loads the category image once, asks the server for
 * the report in the user's temperature unit, and turns each record into an ElaboratedRecord
 * coloured by the configuration the report attaches to that record. OnReportRequested reuses
 * FetchData, writes the rows with Syncfusion XlsIO, and has FileHelper open the file.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Syncfusion.XlsIO;
using Telneria.Helpers;
using Telneria.Interfaces;
using Telneria.Models.Api;
using Telneria.Models.Api.EquipmentModels;
using Telneria.Models.Api.Haccp;
using Telneria.Services.Data.RestApi;
using Xamarin.Forms;

namespace Telneria.ViewModels.EquipmentPageVM.Haccp
{
    /// <summary>
    /// The HACCP report of one probe: readings per hour or per day over a preset or custom
    /// period, each coloured by the configured limits, exported as an Excel file shown as PDF.
    /// </summary>
    public class HaccpDetailsViewModel : StatedUiElement
    {
        /// <summary>Code of the custom period of the interval picker.</summary>
        public const int CustomIntervalCode = 3;

        public HaccpDetailsViewModel(Equipment equipment, DiagnosticType diagnosticType, JSONHaccpConfiguration configuration)
        {
            Equipment = equipment;
            DiagnosticType = diagnosticType;
            Configuration = configuration;

            TimeGranularities = new List<GranularityPickerValue>
            {
                new GranularityPickerValue(DateUtils.TimeGranularity.HOURLY, TranslationHelper.Translate("generic_hourly")),
                new GranularityPickerValue(DateUtils.TimeGranularity.DAILY, TranslationHelper.Translate("generic_daily"))
            };
            TimeIntervalOptions = new List<TimeIntervalPickerValue>
            {
                new TimeIntervalPickerValue(0, TranslationHelper.Translate("generic_last_24_hours")),
                new TimeIntervalPickerValue(1, TranslationHelper.Translate("generic_last_week")),
                new TimeIntervalPickerValue(2, TranslationHelper.Translate("generic_last_month")),
                new TimeIntervalPickerValue(CustomIntervalCode, TranslationHelper.Translate("generic_custom_period"))
            };
            // The first picker entry, hourly, is the starting granularity. It is set on the field,
            // so no change event fires during construction.
            _selectedTimeGranularity = TimeGranularities[0];
            // Custom dates range from midnight one year before today up to the last tick of today,
            // 23:59:59.9999999.
            MaxCustomDateTime = DateTime.Today.AddDays(1).AddTicks(-1);
            MinCustomDateTime = DateTime.Today.AddYears(-1);
            // Code 0 always yields a start, so Value cannot fail here; the first period runs from
            // 24 hours ago to now.
            ChangeTimeInterval(0, FromTimeIntervalPickerValueToDateTime(TimeIntervalOptions[0]).Value);
        }

        public Equipment Equipment { get; }

        public DiagnosticType DiagnosticType { get; }

        private JSONHaccpConfiguration _configuration;
        /// <summary>The probe's configuration: content type and limits in Celsius.</summary>
        public JSONHaccpConfiguration Configuration
        {
            get => _configuration;
            // The setter is private, so the configuration changes only through the constructor and
            // UpdateConfiguration, and each change re-raises ContentType, which is read from it.
            private set
            {
                SetValue(ref _configuration, value);
                OnPropertyChanged(nameof(ContentType));
            }
        }

        #region Bindable properties

        public List<GranularityPickerValue> TimeGranularities { get; }

        public List<TimeIntervalPickerValue> TimeIntervalOptions { get; }

        private GranularityPickerValue _selectedTimeGranularity;
        public GranularityPickerValue SelectedTimeGranularity
        {
            get => _selectedTimeGranularity;
            set => SetValue(ref _selectedTimeGranularity, value);
        }

        private DateTime? _selectedTimeIntervalStart;
        public DateTime? SelectedTimeIntervalStart
        {
            get => _selectedTimeIntervalStart;
            set => SetValue(ref _selectedTimeIntervalStart, value);
        }

        private DateTime? _selectedTimeIntervalEnd;
        public DateTime? SelectedTimeIntervalEnd
        {
            get => _selectedTimeIntervalEnd;
            set => SetValue(ref _selectedTimeIntervalEnd, value);
        }

        private bool _customDatePeriodSelected;
        public bool CustomDatePeriodSelected
        {
            get => _customDatePeriodSelected;
            set => SetValue(ref _customDatePeriodSelected, value);
        }

        private string _customDatePeriodLabel;
        /// <summary>The custom period as "start - end".</summary>
        public string CustomDatePeriodLabel
        {
            get => _customDatePeriodLabel;
            set => SetValue(ref _customDatePeriodLabel, value);
        }

        public DateTime MinCustomDateTime { get; }

        public DateTime MaxCustomDateTime { get; }

        private string _productCategoryImage;
        /// <summary>The image of the configured content type, when the model has one.</summary>
        public string ProductCategoryImage
        {
            get => _productCategoryImage;
            set => SetValue(ref _productCategoryImage, value);
        }

        public string ContentType => Configuration?.productCategory?.name;

        private string _boundsLabel;
        public string BoundsLabel
        {
            get => _boundsLabel;
            set => SetValue(ref _boundsLabel, value);
        }

        /// <summary>The last report received.</summary>
        public HaccpReport Report { get; private set; }

        /// <summary>The rows of the last report, oldest first.</summary>
        public List<ElaboratedRecord> Records { get; private set; } = new List<ElaboratedRecord>();

        #endregion

        /// <summary>
        /// The first day of a preset period (the last 24 hours, week or month); null for the
        /// custom period, whose dates the user picks.
        /// </summary>
        public static DateTime? FromTimeIntervalPickerValueToDateTime(TimeIntervalPickerValue value)
        {
            // Codes 0 to 2 are the preset periods. The 24-hour period keeps the current time of
            // day, while the week and month periods start at midnight. CustomIntervalCode, any
            // other code and a null value all give null.
            switch (value?.Code)
            {
                case 0:
                    return DateTime.Now.AddHours(-24);
                case 1:
                    return DateTime.Today.AddDays(-7);
                case 2:
                    return DateTime.Today.AddMonths(-1);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Sets the period of the report: from start to end (now when none); code -1 marks a
        /// custom period, whose end is the end of its last day.
        /// </summary>
        public void ChangeTimeInterval(int code, DateTime start, DateTime? end = null)
        {
            if (code < 0)
            {
                // A custom period covers whole days. A start on day D at 15:20 with an end on day
                // D+2 becomes day D 00:00 to day D+2 23:59:59.9999999, and without an end the
                // period covers the start day alone.
                SelectedTimeIntervalStart = start.Date;
                SelectedTimeIntervalEnd = (end ?? start).Date.AddDays(1).AddTicks(-1);
                CustomDatePeriodLabel = $"{DateUtils.FormatDate(SelectedTimeIntervalStart.Value)} - {DateUtils.FormatDate(SelectedTimeIntervalEnd.Value)}";
            }
            else
            {
                // Preset periods keep the exact start and end at the current moment unless an end
                // is given.
                SelectedTimeIntervalStart = start;
                SelectedTimeIntervalEnd = end ?? DateTime.Now;
            }
        }

        /// <summary>
        /// Asks the report of the period and turns it into table rows; null when the call fails.
        /// </summary>
        public async Task<List<ElaboratedRecord>> FetchData(DateUtils.TimeGranularity? granularity, DateTime start, DateTime end)
        {
            // The image is fetched only while it is null. LoadProductCategoryImage always leaves a
            // string, empty when nothing was found, so later fetches skip the lookup.
            if (ProductCategoryImage == null)
            {
                await LoadProductCategoryImage();
            }

            // A null granularity falls back to hourly. The user's temperature unit is sent with
            // the request, and the text of that same unit is stored in each row.
            var result = await ApiRepository.GetHaccpReport(Equipment.core.guid, DiagnosticType.guid,
                granularity ?? DateUtils.TimeGranularity.HOURLY, start, end, AppSettingsHelper.TemperatureUnitOfMeasure);
            if (result.Error != null || result.Response == null)
            {
                return null;
            }

            Report = result.Response;
            var unit = AppSettingsHelper.TemperatureUnitOfMeasureText;
            // Each record is coloured by the configuration it names. The rows are then sorted by
            // parsed date, oldest first, whatever order the server used.
            Records = (Report.records ?? new List<HaccpReport.Record>())
                .Select(r => new ElaboratedRecord(r, ConfigurationOf(r), unit))
                .OrderBy(r => r.Date)
                .ToList();
            return Records;
        }

        /// <summary>Reloads the configuration after it was edited.</summary>
        public async Task UpdateConfiguration()
        {
            var result = await ApiRepository.GetSingleHaccpConfiguration(Equipment.core.guid, DiagnosticType.guid);
            // A failed call leaves the current configuration and image as they are. On success the
            // image is reloaded because the configured category may have changed.
            if (result.Response != null)
            {
                Configuration = result.Response;
                await LoadProductCategoryImage();
            }
        }

        /// <summary>
        /// Writes the report of the period as an Excel file and opens it as PDF.
        /// </summary>
        public async Task OnReportRequested(DateUtils.TimeGranularity? granularity, DateTime start, DateTime end)
        {
            // When the fetch fails, nothing is written and SetError is called instead.
            var records = await FetchData(granularity, start, end);
            if (records == null)
            {
                SetError();
                return;
            }

            // The file name carries the equipment name and a timestamp to the second, written with
            // hyphens in place of colons.
            var path = FileHelper.GetExcelReportPath(Equipment.core.name,
                DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss", CultureInfo.InvariantCulture));
            var directory = Path.GetDirectoryName(path);
            // The report directory is created when missing, since FileStream does not create
            // folders.
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // The workbook is fully written and closed before the file is opened.
            WriteExcel(path, granularity ?? DateUtils.TimeGranularity.HOURLY, start, end, records);
            await FileHelper.GetInstance().OpenFileAsync(path, ".xlsx");
        }

        private void WriteExcel(string path, DateUtils.TimeGranularity granularity, DateTime start, DateTime end,
            List<ElaboratedRecord> records)
        {
            // Syncfusion ranges are 1-based [row, column]. Rows 1 to 4 hold the equipment, the
            // probe, the content type with its bounds, and the period; row 5 stays empty, row 6
            // holds the column titles, and data starts at row 7.
            using (var excelEngine = new ExcelEngine())
            {
                var workbook = excelEngine.Excel.Workbooks.Create(1);
                var sheet = workbook.Worksheets[0];
                sheet.Name = "HACCP";

                // The equipment guid stands in when the equipment has no name.
                sheet.Range[1, 1].Text = Equipment.core.name ?? Equipment.core.guid;
                sheet.Range[2, 1].Text = DiagnosticType.name;
                sheet.Range[3, 1].Text = $"{ContentType} {BoundsLabel}".Trim();
                sheet.Range[4, 1].Text = $"{DateUtils.FormatDateWithTime(start, false, true)} - {DateUtils.FormatDateWithTime(end, false, true)}";

                var header = 6;
                sheet.Range[header, 1].Text = granularity == DateUtils.TimeGranularity.DAILY
                    ? TranslationHelper.Translate("generic_day")
                    : TranslationHelper.Translate("generic_hour");
                sheet.Range[header, 2].Text = TranslationHelper.Translate("chart_label_avg");
                sheet.Range[header, 3].Text = TranslationHelper.Translate("chart_label_min");
                sheet.Range[header, 4].Text = TranslationHelper.Translate("chart_label_max");
                sheet.Range[header, 5].Text = TranslationHelper.Translate("generic_unit_of_measure");

                var row = header + 1;
                foreach (var record in records)
                {
                    // Daily rows show only the day; hourly rows show the date and time.
                    sheet.Range[row, 1].Text = granularity == DateUtils.TimeGranularity.DAILY
                        ? DateUtils.FormatDate(record.Date)
                        : DateUtils.FormatDateWithTime(record.Date, false, true);
                    SetNumber(sheet.Range[row, 2], record.Avg);
                    SetNumber(sheet.Range[row, 3], record.Min);
                    SetNumber(sheet.Range[row, 4], record.Max);
                    sheet.Range[row, 5].Text = record.UnitOfMeasure;
                    row++;
                }

                // FileMode.Create replaces any file already at the path.
                using (var stream = new FileStream(path, FileMode.Create, FileAccess.Write))
                {
                    workbook.SaveAs(stream);
                }
                workbook.Close();
            }
        }

        /// <summary>
        /// Values stay numeric cells, and a missing value becomes the translated not-available text
        /// rather than a zero.
        /// </summary>
        private static void SetNumber(IRange cell, double? value)
        {
            if (value != null)
            {
                cell.Number = value.Value;
            }
            else
            {
                cell.Text = TranslationHelper.Translate("generic_na");
            }
        }

        /// <summary>
        /// The report maps configuration ids, as strings, to configurations. A record whose id is
        /// not in the map falls back to the first configuration the map enumerates, and a report
        /// without configurations gives null, which leaves the row uncoloured.
        /// </summary>
        private HaccpReport.SingleConfiguration ConfigurationOf(HaccpReport.Record record)
        {
            if (Report?.configurations == null)
            {
                return null;
            }

            return Report.configurations.TryGetValue(record.configurationId.ToString(), out var configuration)
                ? configuration
                : Report.configurations.Values.FirstOrDefault();
        }

        private async Task LoadProductCategoryImage()
        {
            var modelGuid = Equipment?.core?.model?.guid;
            var categoryGuid = Configuration?.productCategory?.guid;
            // Without a model or a configured category there is nothing to look up; the empty
            // string also marks the image as loaded for FetchData.
            if (modelGuid == null || categoryGuid == null)
            {
                ProductCategoryImage = "";
                return;
            }

            var result = await ApiRepository.GetEquipmentContentType(modelGuid);
            // The image is taken from the model's content type whose guid matches the configured
            // category. A failed call or no match gives an empty string.
            ProductCategoryImage = result.Response?.list?.FirstOrDefault(ct => ct.guid == categoryGuid)?.image ?? "";
        }

        /// <summary>A choice of the granularity picker.</summary>
        public class GranularityPickerValue
        {
            /// <summary>
            /// Key is nullable; FetchData and OnReportRequested read a null granularity as hourly.
            /// </summary>
            public GranularityPickerValue(DateUtils.TimeGranularity? key, string value)
            {
                Key = key;
                Value = value;
            }

            public DateUtils.TimeGranularity? Key { get; }

            public string Value { get; }

            public override string ToString() => Value;
        }

        /// <summary>A choice of the period picker; the code tells the period.</summary>
        public class TimeIntervalPickerValue
        {
            /// <summary>
            /// Codes 0, 1 and 2 pick the preset periods and CustomIntervalCode picks the custom
            /// one; FromTimeIntervalPickerValueToDateTime turns a code into a start.
            /// </summary>
            public TimeIntervalPickerValue(int code, string value)
            {
                Code = code;
                Value = value;
            }

            public int Code { get; }

            public string Value { get; }

            public override string ToString() => Value;
        }

        /// <summary>
        /// One row of the report table: the readings rounded to 2 decimals, each with the colour of
        /// the band it falls in.
        /// </summary>
        public class ElaboratedRecord
        {
            /// <summary>
            /// Colours follow a fixed priority. A record whose switchOn is false takes
            /// switchOnColour for all three values; otherwise a record with defrostOn true takes
            /// defrostOnColour. Any other record has each value coloured on its own by ColourOf. A
            /// rule is skipped when its colour is not configured.
            /// </summary>
            public ElaboratedRecord(HaccpReport.Record record, HaccpReport.SingleConfiguration configuration, string unitOfMeasure)
            {
                Date = DateUtils.ParseZoned(record.date);
                Avg = Round(record.mean);
                Min = Round(record.min);
                Max = Round(record.max);
                UnitOfMeasure = unitOfMeasure;
                if (record.switchOn == false && configuration?.switchOnColour != null)
                {
                    CAvg = CMin = CMax = Color.FromHex(configuration.switchOnColour);
                }
                else if (record.defrostOn == true && configuration?.defrostOnColour != null)
                {
                    CAvg = CMin = CMax = Color.FromHex(configuration.defrostOnColour);
                }
                else
                {
                    CAvg = ColourOf(record.mean, configuration);
                    CMin = ColourOf(record.min, configuration);
                    CMax = ColourOf(record.max, configuration);
                }
            }

            public DateTime Date { get; }

            public double? Avg { get; }

            public double? Min { get; }

            public double? Max { get; }

            public string UnitOfMeasure { get; }

            public Color? CAvg { get; }

            public Color? CMin { get; }

            public Color? CMax { get; }

            /// <summary>
            /// A missing reading stays null rather than becoming zero: 4.567 becomes 4.57, and null
            /// stays null.
            /// </summary>
            private static double? Round(double? value) => value == null ? (double?)null : Math.Round(value.Value, 2);

            /// <summary>The colour of the value's band: in range, or the step colder or hotter it reached.</summary>
            public static Color? ColourOf(double? value, HaccpReport.SingleConfiguration configuration)
            {
                // Without a configuration, every value gets a null colour.
                if (configuration == null)
                {
                    return null;
                }
                if (value == null)
                {
                    return configuration.missingColour != null ? Color.FromHex(configuration.missingColour) : (Color?)null;
                }

                List<double> steps;
                List<string> colours;
                int crossed;
                // Values equal to minValidRange or maxValidRange count as in range; only values
                // strictly below or above them go to the colder or hotter steps.
                if (value.Value < configuration.minValidRange)
                {
                    steps = configuration.colderSteps;
                    colours = configuration.colderColours;
                    // crossed counts how many colder steps lie above the value. With steps -2 and
                    // -5, a value of -3 crosses one step and a value of -6 crosses both.
                    crossed = steps?.Count(s => value.Value < s) ?? 0;
                }
                else if (value.Value > configuration.maxValidRange)
                {
                    steps = configuration.hotterSteps;
                    colours = configuration.hotterColours;
                    // This branch mirrors the colder one: each hotter step below the value counts
                    // as crossed.
                    crossed = steps?.Count(s => value.Value > s) ?? 0;
                }
                else
                {
                    return configuration.inRangeColour != null ? Color.FromHex(configuration.inRangeColour) : (Color?)null;
                }

                // An out-of-range value whose side has no colours gets no colour.
                if (colours == null || colours.Count == 0)
                {
                    return null;
                }
                // With maxValidRange 5, hotter steps 8 and 12 and three hotter colours, a value of
                // 6 picks colour 0, 10 picks colour 1 and 20 picks colour 2. With only two
                // colours, 20 is clamped to the last one, colour 1.
                return Color.FromHex(colours[Math.Min(crossed, colours.Count - 1)]);
            }
        }
    }
}
