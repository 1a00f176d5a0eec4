using System;
using System.Globalization;
using Telneria.Helpers;
using Telneria.Models.Api.EquipmentModels;

namespace Telneria.Models.Api.Sales
{
    /// <summary>
    /// A category's sales of this week, month and year against the period before, as the sales
    /// index cards show them.
    /// </summary>
    public class CategorySalesIndexes
    {
        public CategorySalesIndexes(EquipmentCategory category)
        {
            Category = category;
        }

        public EquipmentCategory Category { get; }

        public PeriodSalesIndexData WeekIndex { get; set; }

        public PeriodSalesIndexData MonthIndex { get; set; }

        public PeriodSalesIndexData YearIndex { get; set; }

        public string SalesWidgetTitle => (TranslationHelper.Translate("widget_sales_indexes_title") + " " + Category?.name).Trim();

        public string UnitOfMeasure => Category?.SalesUnitOfMeasure;

        /// <summary>
        /// True when no period has a sale, now or before.
        /// </summary>
        public bool IsEmpty()
        {
            return IsEmpty(WeekIndex) && IsEmpty(MonthIndex) && IsEmpty(YearIndex);
        }

        private static bool IsEmpty(PeriodSalesIndexData data)
        {
            return data == null || (data.PeriodTotal == 0 && data.LastPeriodTotal == 0);
        }

        /// <summary>
        /// The sales of one period and of the period before it, and the change between them.
        /// </summary>
        public class PeriodSalesIndexData
        {
            public PeriodSalesIndexData(string periodName, string lastPeriodName, double periodTotal, double lastPeriodTotal)
            {
                PeriodName = periodName;
                LastPeriodName = lastPeriodName;
                PeriodTotal = periodTotal;
                LastPeriodTotal = lastPeriodTotal;
            }

            public string PeriodName { get; }

            public string LastPeriodName { get; }

            public double PeriodTotal { get; }

            public double LastPeriodTotal { get; }

            /// <summary>
            /// The change against the period before in percent; null when the period before sold nothing.
            /// </summary>
            public double? Change => LastPeriodTotal == 0 ? (double?)null : Math.Round((PeriodTotal - LastPeriodTotal) * 100 / LastPeriodTotal);

            public string Percentage => Change == null ? "-" : (Change > 0 ? "+" : string.Empty) + Change.Value.ToString(CultureInfo.InvariantCulture) + "%";

            public string TrendImage => Change == null || Change == 0 ? "arrow_equal" : Change > 0 ? "arrow_up" : "arrow_down";

            public string TrendColor => Change == null || Change >= 0 ? "#2CA02C" : "#D62728";
        }
    }
}
