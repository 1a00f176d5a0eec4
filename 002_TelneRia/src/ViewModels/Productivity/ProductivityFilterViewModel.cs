/*
 * Holds the state of the productivity filter screen and turns it into a
 * ProductivityFilterEventArgs. The constructor fills the six period chips and both picker lists,
 * then selects the first entry of each. FetchEquipmentModels replaces EquipmentModels with one
 * model per sales unit of measure from the API. Build indexes straight into those lists, so it
 * needs models loaded and a period selected, which Check confirms. CalculateRadius maps the slider
 * value to a whole radius.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Telneria.Helpers;
using Telneria.Models.Api;
using Telneria.Models.Api.EquipmentModels;
using Telneria.Models.Api.Filters;
using Telneria.Models.Api.Sales;
using Telneria.Services.Data.RestApi;

namespace Telneria.ViewModels.Productivity
{
    public class ProductivityFilterViewModel : BaseViewModel
    {
        private string _datesIntervalLabel;
        private List<EquipmentModel> _equipmentModels;
        private bool _error;
        private bool _isFirstTime;
        private string _radiusDistance;

        public ProductivityFilterViewModel()
        {
            _isFirstTime = true;
            EquipmentModels = new List<EquipmentModel>();
            PeriodsChips = new List<PeriodChip>
            {
                new PeriodChip
                {
                    Period = ProductivityFilterEventArgs.Periods.CURRENT_WEEK,
                    Value = TranslationHelper.Translate("generic_current_week")
                },
                new PeriodChip
                {
                    Period = ProductivityFilterEventArgs.Periods.CURRENT_MONTH,
                    Value = TranslationHelper.Translate("generic_current_month")
                },
                new PeriodChip
                {
                    Period = ProductivityFilterEventArgs.Periods.CURRENT_YEAR,
                    Value = TranslationHelper.Translate("generic_current_year")
                },
                new PeriodChip
                {
                    Period = ProductivityFilterEventArgs.Periods.LAST_7_DAYS,
                    Value = string.Format(TranslationHelper.Translate("generic_last_days_parametrizzed"), 7)
                },
                new PeriodChip
                {
                    Period = ProductivityFilterEventArgs.Periods.LAST_30_DAYS,
                    Value = string.Format(TranslationHelper.Translate("generic_last_days_parametrizzed"), 30)
                },
                new PeriodChip
                {
                    Period = ProductivityFilterEventArgs.Periods.LAST_365_DAYS,
                    Value = string.Format(TranslationHelper.Translate("generic_last_days_parametrizzed"), 365)
                }
            };
            // Defaults are the current-week chip and the first model, limit and operator entries.
            // The slider starts at 0, which CalculateRadius maps to MinRadius.
            SelectedPeriodsChip = PeriodsChips[0];
            EquipmentModelIndex = 0;
            RadiusValue = 0;
            LimitPickerSelectedIndex = 0;
            LimitOperatorPickerSelectedIndex = 0;
            LimitPickerValues = ProductivityFilterEventArgs.LimitValues.ToList();
            LimitOperatorPickerValues = ProductivityFilterEventArgs.LimitOperators.ToList();
            // Sales ranking is the default. Build reads only SalesRadioChecked, so
            // EmptySpeedRadioChecked does not affect the result.
            SalesRadioChecked = true;
            EmptySpeedRadioChecked = false;
        }

        public List<PeriodChip> PeriodsChips { get; }

        public PeriodChip SelectedPeriodsChip { get; set; }

        public List<EquipmentModel> EquipmentModels
        {
            get => _equipmentModels;
            private set
            {
                _equipmentModels = value;
                OnPropertyChanged("EquipmentModels");
            }
        }

        public int EquipmentModelIndex { get; set; }

        public List<int> LimitPickerValues { get; }

        public List<string> LimitOperatorPickerValues { get; }

        public int LimitPickerSelectedIndex { get; set; }

        public int LimitOperatorPickerSelectedIndex { get; set; }

        public double RadiusValue { get; set; }

        public string RadiusDistance
        {
            // Until a value is set, shows the minimum radius followed by the distance unit text,
            // for example 2 and the kilometre text when kilometres are on.
            get => _radiusDistance ??
                   string.Format("{0} {1}", ProductivityFilterEventArgs.MinRadius, AppSettingsHelper.DistanceUnitOfMeasureText);
            set
            {
                _radiusDistance = value;
                OnPropertyChanged("RadiusDistance");
            }
        }

        public string DatesIntervalLabel
        {
            get => _datesIntervalLabel;
            set
            {
                _datesIntervalLabel = value;
                OnPropertyChanged("DatesIntervalLabel");
            }
        }

        public bool SalesRadioChecked { get; set; }

        public bool EmptySpeedRadioChecked { get; set; }

        /// <summary>
        /// Inverts _isFirstTime, which the constructor sets. The close button stays hidden until
        /// something sets this to true.
        /// </summary>
        public bool CloseButtonVisible
        {
            get => !_isFirstTime;
            set
            {
                _isFirstTime = !value;
                OnPropertyChanged("CloseButtonVisible");
            }
        }

        public bool Error
        {
            get => _error;
            set
            {
                _error = value;
                OnPropertyChanged("Error");
            }
        }

        public async Task<bool> FetchEquipmentModels()
        {
            // Cleared first, so a failed request leaves an empty list and Error set rather than
            // the previous models.
            EquipmentModels = new List<EquipmentModel>();
            var response = await ApiRepository.GetEquipmentModels();
            if (response.Error != null)
            {
                Error = true;
                return false;
            }

            var equipmentModelGroups = new Dictionary<string, List<EquipmentModel>>();
            foreach (var equipmentModel in response.Response.list)
            {
                // Models without a sales unit are dropped, and the rest are grouped by that unit.
                if (equipmentModel.saleUnitOfMeasure != null)
                {
                    if (!equipmentModelGroups.ContainsKey(equipmentModel.saleUnitOfMeasure))
                        equipmentModelGroups.Add(equipmentModel.saleUnitOfMeasure, new List<EquipmentModel>());
                    equipmentModelGroups[equipmentModel.saleUnitOfMeasure].Add(equipmentModel);
                }
            }

            var equipmentModelList = new List<EquipmentModel>();
            // Keeps only the first model of each group. For models A (kg), B (kg) and C (l), the
            // list ends up holding A and C.
            foreach (var (_, value) in equipmentModelGroups)
                equipmentModelList.Add(value[0]);

            EquipmentModels = equipmentModelList;
            return true;
        }

        public bool Check()
        {
            // Only the period selection is checked. The picker indexes are not validated here.
            return SelectedPeriodsChip != null;
        }

        public ProductivityFilterEventArgs Build()
        {
            // Throws if EquipmentModelIndex is past the end of EquipmentModels, for example while
            // the list is still empty before FetchEquipmentModels succeeds.
            return new ProductivityFilterEventArgs
            {
                Period = SelectedPeriodsChip.Period,
                Radius = CalculateRadius(RadiusValue),
                RankType = new RankType
                {
                    type = SalesRadioChecked ? RankType.RankTipology.SALES : RankType.RankTipology.EMPTY_SPEED
                },
                EquipmentModel = EquipmentModels[EquipmentModelIndex],
                LimitOperator = ProductivityFilterEventArgs.GetLimitOperator(LimitOperatorPickerSelectedIndex),
                LimitValue = LimitPickerValues[LimitPickerSelectedIndex]
            };
        }

        /// <summary>
        /// Maps the slider value linearly from MinRadius (value 0) to MaxRadius (value 1) and
        /// truncates. In kilometres, 0.5 gives 2 + 0.5 × 48 = 26; in miles, 0.5 gives 1 + 0.5 × 30
        /// = 16.
        /// </summary>
        public static int CalculateRadius(double sliderValue)
        {
            return (int) (ProductivityFilterEventArgs.MinRadius + sliderValue *
                (ProductivityFilterEventArgs.MaxRadius - ProductivityFilterEventArgs.MinRadius));
        }
    }
}
