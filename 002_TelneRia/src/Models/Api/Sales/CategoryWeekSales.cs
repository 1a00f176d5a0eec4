using System;

namespace Telneria.Models.Api.Sales
{
    /// <summary>
    /// A category's sales by day of the week, as the weekly sales widget draws them. Only the day
    /// entry a Sale turns into is here; the widget's own figures belong with the widget (partial).
    /// </summary>
    public partial class CategoryWeekSales
    {
        public partial class WeekDaySales
        {
            /// <summary>One day's sales: its value, date, week ("2026-W03") and day of the week.</summary>
            public class WeekSale
            {
                public WeekSale(double? value, DateTime date, string weekOfYear, DayOfWeek dayOfWeek)
                {
                    this.value = value;
                    this.date = date;
                    this.weekOfYear = weekOfYear;
                    this.dayOfWeek = dayOfWeek;
                }

                public double? value { get; }
                public DateTime date { get; }
                public string weekOfYear { get; }
                public DayOfWeek dayOfWeek { get; }
            }
        }
    }
}
