using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Telneria.Helpers;
using Telneria.Models.Api;
using Telneria.Models.Api.EquipmentModels;
using Telneria.Models.Api.Haccp;
using Telneria.Pages.Equipment.HaccpConfiguration;
using Telneria.Pages.Equipment.HaccpDetails;
using Xamarin.Forms;

namespace Telneria.ViewModels.EquipmentPageVM.Haccp
{
    /// <summary>
    /// The 24-hour HACCP compliance widget of one probe: how many of the last hours the probe
    /// stayed in range, colder, hotter, defrosting or without data. A probe without configuration
    /// shows the "not configured" widget, whose tap opens the configuration.
    /// </summary>
    public class HaccpWidgetViewModel : BaseViewModel
    {
        private const float HoursInDay = 24f;

        public HaccpWidgetViewModel(Equipment equipment, DiagnosticType diagnosticType, JSONHaccpConfiguration configuration = null)
        {
            Equipment = equipment;
            DiagnosticType = diagnosticType;
            Configuration = configuration;
            TappedCommand = new Command(OnTapped);
        }

        public Equipment Equipment { get; }

        public DiagnosticType DiagnosticType { get; }

        /// <summary>The configuration of the probe, null while it has none.</summary>
        public JSONHaccpConfiguration Configuration { get; }

        private HaccpConfigurationManager _configurationManager;
        /// <summary>The hours of the last day, sorted by band; set once the report has arrived.</summary>
        public HaccpConfigurationManager ConfigurationManager
        {
            get => _configurationManager;
            set
            {
                if (SetValue(ref _configurationManager, value))
                {
                    OnPropertyChanged(nameof(HasHaccpData));
                }
            }
        }

        public ICommand TappedCommand { get; }

        /// <summary>True once at least one hour of the report has been counted.</summary>
        public bool HasHaccpData => ConfigurationManager != null && ConfigurationManager.RecordCount > 0;

        public float ColdHours => ConfigurationManager?.Cold.Hours ?? 0;

        public float HotHours => ConfigurationManager?.Hot.Hours ?? 0;

        public float DefrostTime => ConfigurationManager?.DefrostOn ?? 0;

        public float EmptyHours => ConfigurationManager?.Empty ?? 0;

        public float InRangeHours => ConfigurationManager?.InRange ?? 0;

        public double ColdPercentage => Percentage(ColdHours);

        public double HotPercentage => Percentage(HotHours);

        public double DefrostPercentage => Percentage(DefrostTime);

        public double EmptyPercentage => Percentage(EmptyHours);

        public double InRangePercentage => Percentage(InRangeHours);

        private static double Percentage(float hours) => 100.0 * hours / HoursInDay;

        /// <summary>Tells the widget that the counters changed.</summary>
        public void NotifyRecordsChanged()
        {
            OnPropertyChanged(nameof(HasHaccpData));
            OnPropertyChanged(nameof(ColdHours));
            OnPropertyChanged(nameof(HotHours));
            OnPropertyChanged(nameof(DefrostTime));
            OnPropertyChanged(nameof(EmptyHours));
            OnPropertyChanged(nameof(InRangeHours));
        }

        /// <summary>
        /// A configured probe opens its HACCP report; a probe without configuration opens the
        /// configuration page.
        /// </summary>
        private void OnTapped()
        {
            CommonHelper.ManageDoubleClick(async () =>
            {
                if (Configuration != null)
                {
                    var model = new HaccpDetailsViewModel(Equipment, DiagnosticType, Configuration);
                    await App.NavigationService.NavigateAsync(new HaccpDetailsPage(model));
                }
                else
                {
                    var model = new HaccpConfigurationViewModel(Equipment, DiagnosticType);
                    await App.NavigationService.NavigateAsync(new HaccpConfigurationPage(model));
                }
            });
        }

        /// <summary>
        /// Sorts the hourly records of a HACCP report into bands (in range, colder, hotter,
        /// defrost, no data) with the colours of the report's configurations.
        /// </summary>
        public class HaccpConfigurationManager
        {
            private readonly List<HaccpReport.SingleConfiguration> _configurations;

            public HaccpConfigurationManager(List<HaccpReport.SingleConfiguration> configurations)
            {
                _configurations = configurations ?? new List<HaccpReport.SingleConfiguration>();
                var first = _configurations.FirstOrDefault();
                ColdColors = first?.colderColours?.ToList() ?? new List<string>();
                HotColors = first?.hotterColours?.ToList() ?? new List<string>();
                DefrostColor = first?.defrostOnColour;
                InRangeColor = first?.inRangeColour;
            }

            /// <summary>Hours colder than the range, per colour (step).</summary>
            public TemperatureBand Cold { get; } = new TemperatureBand();

            /// <summary>Hours hotter than the range, per colour (step).</summary>
            public TemperatureBand Hot { get; } = new TemperatureBand();

            public List<string> ColdColors { get; }

            public List<string> HotColors { get; }

            public string DefrostColor { get; }

            public string InRangeColor { get; }

            /// <summary>Hours with the defrost on: they count as compliant.</summary>
            public float DefrostOn { get; private set; }

            public float InRange { get; private set; }

            /// <summary>Hours without a reading.</summary>
            public float Empty { get; private set; }

            public int RecordCount { get; private set; }

            /// <summary>Counts one hour of the report in its band.</summary>
            public void AddTemperatureRecord(HaccpReport.Record record)
            {
                if (record == null)
                {
                    return;
                }

                RecordCount++;
                var configuration = ConfigurationOf(record);
                var value = record.mean ?? record.max ?? record.min;
                if (record.defrostOn == true)
                {
                    DefrostOn++;
                }
                else if (value == null || configuration == null)
                {
                    Empty++;
                }
                else if (value.Value < configuration.minValidRange)
                {
                    Cold.Add(StepColour(configuration.colderSteps, configuration.colderColours, s => value.Value < s));
                }
                else if (value.Value > configuration.maxValidRange)
                {
                    Hot.Add(StepColour(configuration.hotterSteps, configuration.hotterColours, s => value.Value > s));
                }
                else
                {
                    InRange++;
                }
            }

            private HaccpReport.SingleConfiguration ConfigurationOf(HaccpReport.Record record)
            {
                var index = record.configurationId;
                if (index >= 0 && index < _configurations.Count)
                {
                    return _configurations[index];
                }
                return _configurations.FirstOrDefault();
            }

            /// <summary>The colour of the step the value passed: the first colour before any step.</summary>
            private static string StepColour(List<double> steps, List<string> colours, Func<double, bool> passed)
            {
                if (colours == null || colours.Count == 0)
                {
                    return "#808080";
                }
                var crossed = steps?.Count(passed) ?? 0;
                return colours[Math.Min(crossed, colours.Count - 1)];
            }
        }

        /// <summary>The hours of a band (colder or hotter), counted per colour.</summary>
        public class TemperatureBand
        {
            /// <summary>Colour (hex) → number of hours.</summary>
            public Dictionary<string, int> Temperatures { get; } = new Dictionary<string, int>();

            public float Hours => Temperatures.Values.Sum();

            public void Add(string colour)
            {
                Temperatures.TryGetValue(colour, out var hours);
                Temperatures[colour] = hours + 1;
            }
        }
    }
}
