/*
 * Carries the productivity filter the user chose and turns its parts into request values.
 * PeriodChip pairs a period with the text shown for it. A period becomes start and end dates
 * through the DateUtils lists, which give the start at index 0 and the end at index 1. The radius
 * is held in the user's unit, and RadiusInKm converts it to kilometres.
 */
using System;
using System.Collections.Generic;
using Telneria.Helpers;
using Telneria.Models.Api.EquipmentModels;
using Telneria.Models.Api.Filters;
using Telneria.Models.Api.Sales;

namespace Telneria.ViewModels.Productivity
{
    public class PeriodChip
    {
        public ProductivityFilterEventArgs.Periods Period { get; set; }

        public string Value { get; set; }
    }

    public class ProductivityFilterEventArgs : EventArgs
    {
        public static readonly int[] LimitValues = { 0, 1, 2, 3, 4, 5 };

        /// <summary>
        /// Display symbols for the operator picker. GetLimitOperator maps them to the operator
        /// strings that are sent.
        /// </summary>
        public static readonly string[] LimitOperators = { ">", "<", "=", "≠"};

        /// <summary>
        /// Radius bounds follow the unit setting: 2 to 50 when kilometres are on, and 1 to 31
        /// otherwise.
        /// </summary>
        public static int MaxRadius => AppSettingsHelper.IsKmOn ? 50 : 31;

        public static int MinRadius => AppSettingsHelper.IsKmOn ? 2 : 1;

        public Periods Period { get; set; }

        public EquipmentModel EquipmentModel { get; set; }

        public RankType RankType { get; set; }

        public string LimitOperator { get; set; }

        public int LimitValue { get; set; }

        public int Radius { get; set; }

        /// <summary>
        /// When kilometres are off, the stored value is converted with UnitOfMeasurementHelper and
        /// truncated to an int.
        /// </summary>
        public int RadiusInKm => AppSettingsHelper.IsKmOn ? Radius : (int)UnitOfMeasurementHelper.FromMilesToKm(Radius);

        public static string GetPeriodDate(bool begin, Periods period)
        {
            switch (period)
            {
                case Periods.CURRENT_WEEK:
                    return DateUtils.ToSendDateShort(GetPeriodDate(begin, DateUtils.GetCurrentWeek()));
                case Periods.CURRENT_MONTH:
                    return DateUtils.ToSendDateShort(GetPeriodDate(begin, DateUtils.GetCurrentMonth()));
                case Periods.CURRENT_YEAR:
                    return DateUtils.ToSendDateShort(GetPeriodDate(begin, DateUtils.GetCurrentYear()));
                case Periods.LAST_7_DAYS:
                    return DateUtils.ToSendDateShort(GetPeriodDate(begin, DateUtils.GetLast7Days()));
                case Periods.LAST_30_DAYS:
                    return DateUtils.ToSendDateShort(GetPeriodDate(begin, DateUtils.GetLast30Days()));
                case Periods.LAST_365_DAYS:
                    return DateUtils.ToSendDateShort(GetPeriodDate(begin, DateUtils.GetLast365Days()));
                default:
                    // Every named Periods value is handled, so this is reached only for a value
                    // cast from an integer outside the enum.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// begin selects the first date of the list and end selects the second.
        /// </summary>
        private static DateTime GetPeriodDate(bool begin, IReadOnlyList<DateTime> dates)
        {
            var index = begin ? 0 : 1;
            return dates[index];
        }

        public string GetEndPeriodDate()
        {
            return GetPeriodDate(false, Period);
        }

        public string GetStartPeriodDate()
        {
            return GetPeriodDate(true, Period);
        }

        public static string GetLimitOperator(int index)
        {
            // Index 3 maps to "!=" rather than the displayed "≠". Any index outside 0 to 3 throws
            // IndexOutOfRangeException.
            return index == 3 ? "!=" : LimitOperators[index];
        }

        public enum Periods
        {
            CURRENT_WEEK,
            CURRENT_MONTH,
            CURRENT_YEAR,
            LAST_7_DAYS,
            LAST_30_DAYS,
            LAST_365_DAYS
        }
    }
}
