/*
 * Turns one diagnostic into the text and colors shown for a temperature in an equipment list.
 * IsValid decides whether the reading is recent enough: its start time, taken from the first value
 * when there are values, must fall within the last three hours in the plant's time zone. The
 * temperature text, unit and HACCP colors fall back to a not-available label, no unit and gray
 * when the reading is invalid or missing.
 */
using System;
using Telneria.Helpers;
using Telneria.Models.Api;

namespace Telneria.ViewModels
{
    internal class EquipmentListTemperatureViewModel : BaseViewModel
    {
        private Diagnostic diagnostic;

        private System.TimeZoneInfo timeZone;

        public EquipmentListTemperatureViewModel(Diagnostic _diagnostic, string _timeZoneName)
        {
            Diagnostic = _diagnostic;
            // FindSystemTimeZoneById throws when the name is not a known zone id, so an unknown
            // plant zone makes construction fail.
            TimeZone = TimeZoneInfo.FindSystemTimeZoneById(_timeZoneName);
        }

        public System.TimeZoneInfo TimeZone
        {
            get => timeZone;
            set { SetValue(ref timeZone, value); }
        }

        public Diagnostic Diagnostic
        {
            get => diagnostic;
            set { SetValue(ref diagnostic, value); }
        }

        public bool IsValid
        {
            get
            {
                if (Diagnostic == null || !Diagnostic.HasTemeperatureValue)
                {
                    return false;
                }

                // Cutoff example: at 14:00 in the plant zone, date becomes 11:00, so a reading
                // that began at 10:59 plant time is invalid and one that began at 11:00 is valid.
                var date = TimeZoneInfo.ConvertTime(DateTime.Now, timeZone);
                date = date.AddHours(-3);
                
                var beginDate = Diagnostic.beginDate;

                // When values exist, the first entry's start time is used instead of the
                // diagnostic's own beginDate.
                if (Diagnostic.values != null && Diagnostic.values.Length > 0)
                {
                    beginDate = Diagnostic.values[0].beginDate;
                }

                // The instant the zoned text names, whatever its offset.
                var beginDateLocal = DateUtils.ParseZoned(beginDate);

                // Converting into the plant zone yields a time comparable with the
                // cutoff.
                var beginDateLocalUser = TimeZoneInfo.ConvertTime(beginDateLocal, timeZone);

                return beginDateLocalUser >= date;
            }
        }
        
        public string TemperatureText
        {
            get
            {
                if (IsValid)
                {
                    return Diagnostic.TempearatureValue.ToString() ?? "";
                }
                else
                {
                    // An invalid or missing reading shows the translated not-available label in
                    // upper case instead of a number.
                    return TranslationHelper.Translate("generic_na").ToUpper();
                }
                
            }
        }

        public string TemperatureUm
        {
            get
            {
                if (IsValid)
                {
                    return AppSettingsHelper.TemperatureUnitOfMeasureText;
                }
                else
                {
                    // No unit is returned when invalid, so the not-available label is not followed
                    // by a unit.
                    return null;
                }
                
            }
        }

        public bool HasHaccp => Diagnostic.HasHaccp;

        public string HaccpColor
        {
            get
            {
                // A reading in the good range gets a fixed color, and any other valid HACCP
                // reading uses the diagnostic's own color; without HACCP or a valid reading the
                // background is gray.
                if (HasHaccp && IsValid)
                {
                    if (Diagnostic.IsInGoodRange)
                    {
                        return "#91B8A1";
                    }
                    else
                    {
                        return Diagnostic.HaccpColor;
                    }
                }
                else
                {
                    return "DarkGray";
                }
            }
        }

        public string TextColor
        {
            get
            {
                // Dark gray text is paired with the HACCP background and white text with the gray
                // fallback, matching the branches of HaccpColor.
                if (HasHaccp && IsValid)
                {
                    return "DarkGray";
                }
                else
                {
                    return "White";
                }
            }
        }

        public string HaccpText
        {
            get
            {
                // The label depends only on HACCP being present, not on whether the reading is
                // valid.
                if (HasHaccp)
                {
                    return TranslationHelper.Translate("generic_haccp");
                }

                return "";
            }
        }
    }
}
