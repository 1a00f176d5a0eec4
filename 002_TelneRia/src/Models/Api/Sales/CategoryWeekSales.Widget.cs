using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Telneria.Helpers;
using Telneria.Models.Api.EquipmentModels;

namespace Telneria.Models.Api.Sales
{
    /// <summary>
    /// The figures of the weekly sales widget: one stacked series per day of the week, the total of
    /// each week, and the change of the last week against the one before.
    /// </summary>
    public partial class CategoryWeekSales
    {
        private static readonly string[] DayColors =
        {
            "#1F77B4", "#FF7F0E", "#2CA02C", "#D62728", "#9467BD", "#8C564B", "#E377C2"
        };

        public CategoryWeekSales(EquipmentCategory category, List<Sale> dailySales)
        {
            Category = category;
            var weekSales = dailySales
                .Where(s => s.startDate != null)
                .Select(s => new WeekDaySales.WeekSale(s.getValue(), s.StartDate, WeekOf(s.StartDate), s.StartDate.DayOfWeek))
                .ToList();

            Monday = new WeekDaySales(DayOfWeek.Monday, weekSales);
            Tuesday = new WeekDaySales(DayOfWeek.Tuesday, weekSales);
            Wednesday = new WeekDaySales(DayOfWeek.Wednesday, weekSales);
            Thursday = new WeekDaySales(DayOfWeek.Thursday, weekSales);
            Friday = new WeekDaySales(DayOfWeek.Friday, weekSales);
            Saturday = new WeekDaySales(DayOfWeek.Saturday, weekSales);
            Sunday = new WeekDaySales(DayOfWeek.Sunday, weekSales);

            CompleteWeekTotals = weekSales
                .GroupBy(s => s.weekOfYear)
                .OrderBy(g => g.Key)
                .Select(g => new WeekTotal(g.Key, g.Sum(s => s.value ?? 0)))
                .ToList();

            MaxChartValue = CompleteWeekTotals.Count == 0 ? 1 : Math.Ceiling(CompleteWeekTotals.Max(w => w.Total) * 1.1 + 1);

            if (CompleteWeekTotals.Count >= 2)
            {
                var last = CompleteWeekTotals[CompleteWeekTotals.Count - 1].Total;
                var before = CompleteWeekTotals[CompleteWeekTotals.Count - 2].Total;
                if (before > 0)
                {
                    Percentage = Math.Round((last - before) * 100 / before);
                }
            }
        }

        public EquipmentCategory Category { get; }

        public WeekDaySales Monday { get; }
        public WeekDaySales Tuesday { get; }
        public WeekDaySales Wednesday { get; }
        public WeekDaySales Thursday { get; }
        public WeekDaySales Friday { get; }
        public WeekDaySales Saturday { get; }
        public WeekDaySales Sunday { get; }

        /// <summary>
        /// The total of each week, oldest first.
        /// </summary>
        public List<WeekTotal> CompleteWeekTotals { get; }

        public double MaxChartValue { get; }

        /// <summary>
        /// The change of the last week against the week before, in percent; null when it cannot be computed.
        /// </summary>
        public double? Percentage { get; }

        public bool HasPercentage => Percentage != null;

        public string PercentageText => Percentage == null ? string.Empty
            : (Percentage > 0 ? "+" : string.Empty) + Percentage.Value.ToString(CultureInfo.InvariantCulture) + "%";

        public string PercentageColor => Percentage == null || Percentage >= 0 ? "#2CA02C" : "#D62728";

        public string PercentageImage => Percentage == null || Percentage >= 0 ? "arrow_up" : "arrow_down";

        public string SalesWidgetTitle => (TranslationHelper.Translate("widget_sales_by_weeks_title") + " " + Category?.name).Trim();

        public string TotalText => TranslationHelper.Translate("generic_total") + ": "
            + Math.Round(CompleteWeekTotals.Sum(w => w.Total), 2).ToString(CultureInfo.InvariantCulture) + " " + Category?.SalesUnitOfMeasure;

        public string AxisTitle => Category?.SalesUnitOfMeasure;

        /// <summary>
        /// The ISO week of a date, e.g. "2026-W03".
        /// </summary>
        public static string WeekOf(DateTime date)
        {
            return ISOWeek.GetYear(date).ToString(CultureInfo.InvariantCulture) + "-W" + ISOWeek.GetWeekOfYear(date).ToString("00", CultureInfo.InvariantCulture);
        }

        public partial class WeekDaySales
        {
            public WeekDaySales(DayOfWeek day, List<WeekSale> allSales)
            {
                this.day = day;
                color = DayColors[((int)day + 6) % 7];
                sales = allSales.Where(s => s.dayOfWeek == day).OrderBy(s => s.date)
                    .Select(s => new WeekPoint(s.weekOfYear, s.value, s.date)).ToList();
            }

            public DayOfWeek day { get; }

            public string color { get; }

            /// <summary>
            /// This day's sale in each week, as points of the stacked chart (x: week, y: value).
            /// </summary>
            public List<WeekPoint> sales { get; }

            /// <summary>
            /// One point of a day's series.
            /// </summary>
            public class WeekPoint
            {
                public WeekPoint(string week, double? value, DateTime date)
                {
                    this.week = week;
                    this.value = value;
                    this.date = date;
                }

                public string week { get; }

                public double? value { get; }

                public DateTime date { get; }
            }
        }

        /// <summary>
        /// The total of one week (the line over the stacked days).
        /// </summary>
        public class WeekTotal
        {
            public WeekTotal(string week, double total)
            {
                this.week = week;
                Total = total;
            }

            public string week { get; }

            public double Total { get; }
        }
    }
}
