using System;
using System.Collections.Generic;
using System.Globalization;

namespace Telneria.Helpers
{
    /// <summary>
    /// Dates as the back-end writes them (ISO 8601, with or without the zone offset) and as the
    /// app shows them, and the periods the app asks data for, in a given time zone.
    /// </summary>
    public static class DateUtils
    {
        private const string ISO8601 = "yyyy-MM-dd'T'HH:mm:ss";
        private const string ISO8601_ZONED = "yyyy-MM-dd'T'HH:mm:sszzz";
        private const string SEND_DATE_SHORT = "yyyy-MM-dd";

        public enum TimeGranularity
        {
            HOURLY,
            DAILY
        }

        #region Parsing and formatting for the back-end

        /// <returns>the local time of an ISO 8601 text</returns>
        public static DateTime ParseIso8601(string text)
        {
            return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        }

        /// <returns>the instant of a zoned text, in this phone's time</returns>
        public static DateTime ParseZoned(string text)
        {
            return DateTimeOffset.Parse(text, CultureInfo.InvariantCulture).LocalDateTime;
        }

        /// <returns>the wall-clock time the zoned text names, in its own zone</returns>
        public static DateTime ParseWithoutLosingTimeZone(string text)
        {
            return DateTimeOffset.Parse(text, CultureInfo.InvariantCulture).DateTime;
        }

        public static string ToIso8601(DateTime? date)
        {
            return date?.ToString(ISO8601, CultureInfo.InvariantCulture);
        }

        public static string ToIso8601Zoned(DateTime date)
        {
            return new DateTimeOffset(date).ToString(ISO8601_ZONED, CultureInfo.InvariantCulture);
        }

        /// <summary>The zoned text, escaped for a query string (the offset's '+').</summary>
        public static string ToSendIso8601Zoned(this DateTime date)
        {
            return Uri.EscapeDataString(ToIso8601Zoned(date));
        }

        public static string ToSendDateShort(DateTime date)
        {
            return date.ToString(SEND_DATE_SHORT, CultureInfo.InvariantCulture);
        }

        #endregion

        #region Display

        public static string FormatDate(DateTime date)
        {
            return date.ToString("d", CultureInfo.CurrentCulture);
        }

        public static string FormatDateWithTime(DateTime date, bool withSeconds, bool withYear)
        {
            var day = withYear ? date.ToString("d", CultureInfo.CurrentCulture) : date.ToString("dd/MM", CultureInfo.CurrentCulture);
            var time = date.ToString(withSeconds ? "HH:mm:ss" : "HH:mm", CultureInfo.CurrentCulture);
            return day + " " + time;
        }

        public static string GetFormattedDateString(DateTime date)
        {
            return date.ToString("dd MMM yyyy", CultureInfo.CurrentCulture);
        }

        public static string GetStringMonthFromNumber(int month)
        {
            return CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(month);
        }

        public static string WeekOfYearText(DateTime date)
        {
            return "W" + GetIso8601WeekOfYear(date);
        }

        /// <returns>0 for Monday to 6 for Sunday</returns>
        public static int DayOfTheWeekNormalized(DateTime date)
        {
            return ((int)date.DayOfWeek + 6) % 7;
        }

        public static int GetIso8601WeekOfYear(DateTime date)
        {
            return ISOWeek.GetWeekOfYear(date);
        }

        #endregion

        #region Periods, in a zone's wall-clock time

        private static DateTime Now(TimeZoneInfo zone) => TimeZoneInfo.ConvertTime(DateTime.Now, zone);

        public static DateTime EndOfTheDay(TimeZoneInfo zone) => Now(zone).Date.AddDays(1).AddTicks(-1);

        public static DateTime StartOfMonth(TimeZoneInfo zone)
        {
            var now = Now(zone);
            return new DateTime(now.Year, now.Month, 1);
        }

        public static DateTime StartOfNextMonth(TimeZoneInfo zone) => StartOfMonth(zone).AddMonths(1);

        public static DateTime StartOfYear(TimeZoneInfo zone) => new DateTime(Now(zone).Year, 1, 1);

        public static DateTime StartOfWeek(DateTime date, DayOfWeek firstDay)
        {
            var diff = (7 + (date.DayOfWeek - firstDay)) % 7;
            return date.Date.AddDays(-diff);
        }

        /// <summary>The start of last week (its Monday, as ISO weeks start): for comparing this week with last.</summary>
        public static DateTime TwoWeeksAgo(TimeZoneInfo zone) => StartOfWeek(Now(zone), DayOfWeek.Monday).AddDays(-7);

        public static DateTime TwoMonthsAgo(TimeZoneInfo zone) => StartOfMonth(zone).AddMonths(-1);

        /// <summary>The end of this year's period so far, a year back: for comparing with last year.</summary>
        public static DateTime YearAgo(TimeZoneInfo zone) => StartOfNextMonth(zone).AddYears(-1);

        public static DateTime TwoYearsAgo(TimeZoneInfo zone) => StartOfYear(zone).AddYears(-1);

        /// <returns>[start, end] of the week so far</returns>
        public static IReadOnlyList<DateTime> GetCurrentWeek() =>
            new[] { StartOfWeek(DateTime.Today, DayOfWeek.Monday), DateTime.Today };

        public static IReadOnlyList<DateTime> GetCurrentMonth() =>
            new[] { new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1), DateTime.Today };

        public static IReadOnlyList<DateTime> GetCurrentYear() =>
            new[] { new DateTime(DateTime.Today.Year, 1, 1), DateTime.Today };

        public static IReadOnlyList<DateTime> GetLast7Days() => new[] { DateTime.Today.AddDays(-7), DateTime.Today };

        public static IReadOnlyList<DateTime> GetLast30Days() => new[] { DateTime.Today.AddDays(-30), DateTime.Today };

        public static IReadOnlyList<DateTime> GetLast365Days() => new[] { DateTime.Today.AddDays(-365), DateTime.Today };

        #endregion
    }
}
