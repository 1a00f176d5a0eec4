/*
 * Models one alarm as exchanged with the API, and derives display values from its raw fields for
 * the UI. The derived properties read the fields on every access and cache nothing. Status flags
 * parse `statusCode` as an integer and compare it with the `AlarmFilter` codes. Severity flags
 * compare `type.severity` with three fixed GUID strings, so `type` must be set before any of these
 * are read. Date properties parse `lastSignalDate` through `DateUtils` and hide years before
 * `MIN_YEAR_LIMIT`. `ParametersAlarmText` flattens every parameter of every group into one
 * newline-separated string.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Telneria.Helpers;
using Telneria.Services;
using Telneria.Services.Permissions;

namespace Telneria.Models.Api
{
    /// <summary>
    /// Only members marked `DataMember` take part in serialization, so `diagnosticType` and every
    /// computed property stay local to the app.
    /// </summary>
    [DataContract]
    public class Alarm
    {
        [DataMember] public bool closable { get; set; }
        [DataMember] public string closureDate { get; set; }
        [DataMember] public string equipmentGuid { get; set; } // This member is not managed in constructors to preserve compatibility and it should be set separately if needed
        [DataMember] public GeoPosition estimatedPosition { get; set; }
        [DataMember] public string firstSignalDate { get; set; }
        [DataMember] public List<AlarmParamGroup> groupParams { get; set; }
        [DataMember] public string guid { get; set; }
        [DataMember] public string lastSignalDate { get; set; }
        [DataMember] public string statusCode { get; set; }
        [DataMember] public int timesSeen { get; set; }
        [DataMember] public AlarmType type { get; set; }
        [DataMember] public PartialWorkOrder workOrder { get; set; }
        /// <summary>
        /// This is not a `DataMember`, so it is never sent or received; only the seven-argument
        /// constructor sets it, and it drives `AlarmTypeName`.
        /// </summary>
        public DiagnosticType diagnosticType { get; set; }

        #region Concatenated fields

        /// <summary>
        /// The formatted name is used only when both a diagnostic type and a format string exist;
        /// `diagnosticType.name` fills slot {0}. For example, format "Probe {0}" with name "T1"
        /// gives "Probe T1"; otherwise `type.name` is upper-cased, which throws if it is null.
        /// </summary>
        public string AlarmTypeName =>
            diagnosticType != null && type.alarmNameFormatting != null ? string.Format(type.alarmNameFormatting, diagnosticType.name) : type.name.ToUpper();

        public bool HasDateAlarm => DateAlarm != null;

        /// <summary>
        /// This parses with `ParseZoned`, unlike `DateAlarm`, and returns null for any year before
        /// `MIN_YEAR_LIMIT` (2000), so a date such as year 1 shows as absent.
        /// </summary>
        public string PhoneBasedDateAlarm
        {
            get
            {
                var date = DateUtils.ParseZoned(lastSignalDate);
                if (date.Year < MIN_YEAR_LIMIT)
                    return null;
                return DateUtils.FormatDateWithTime(date, false, true);
            }
        }

        /// <summary>
        /// `HasDateAlarm` depends on this returning null, which happens when the parsed year is
        /// before 2000.
        /// </summary>
        public string DateAlarm
        {
            get
            {
                var date = DateUtils.ParseWithoutLosingTimeZone(lastSignalDate);
                if (date.Year < MIN_YEAR_LIMIT)
                    return null;
                return DateUtils.FormatDateWithTime(date, false, true);
            }
        }

        /// <summary>
        /// The same string is parsed both ways, and the result is true when the two `DateTime`
        /// values differ; both parses run again on every read.
        /// </summary>
        public bool DifferentTimeZone
        {
            get
            {
                var noTimeZone = DateUtils.ParseWithoutLosingTimeZone(lastSignalDate);
                var zoned = DateUtils.ParseZoned(lastSignalDate);
                return noTimeZone != zoned;
            }
        }
        /// <summary>
        /// This yields an empty string rather than null, so bindings always receive text.
        /// </summary>
        public string FormattedClosureDate => closureDate != null ? DateUtils.FormatDateWithTime(DateUtils.ParseWithoutLosingTimeZone(closureDate), false, true) : "";
        /// <summary>
        /// `int.Parse` throws on a null or non-numeric `statusCode`, so each status flag requires a
        /// numeric code in the 0 to 3 range that `AlarmFilter` defines.
        /// </summary>
        public bool IsClosedAlarm => int.Parse(statusCode) == AlarmFilter.RECENTLY_CLOSED || int.Parse(statusCode) == AlarmFilter.CLOSED;
        public bool IsOpenAlarm => int.Parse(statusCode) == AlarmFilter.NOT_MANAGED;
        public bool IsInWorkAlarm => int.Parse(statusCode) == AlarmFilter.MANAGED;
        /// <summary>
        /// Codes greater than `MANAGED` (1), meaning `RECENTLY_CLOSED` 2 and `CLOSED` 3, give
        /// "Gray"; codes 0 and 1 give "Pink".
        /// </summary>
        public string CircleColor => int.Parse(statusCode) > AlarmFilter.MANAGED ? "Gray" : "Pink";
        /// <summary>
        /// `severity` holds a GUID string, and the comparison is an exact, case-sensitive string
        /// match against the constants below.
        /// </summary>
        public bool IsSeverityUrgent => type.severity.Equals(SEVERITY_URGENT_GUID);
        public bool IsSeverityHigh => type.severity.Equals(SEVERITY_HIGH_GUID);
        public bool IsSeverityWarning => type.severity.Equals(SEVERITY_WARNING_GUID);
        /// <summary>
        /// A closed alarm is gray whatever its severity; otherwise warning is orange, and urgent,
        /// high or any unrecognized severity gets "#B6000F".
        /// </summary>
        public string SeverityTextColor => IsClosedAlarm ? "Gray" : type.severity.Equals(SEVERITY_WARNING_GUID) ? "Orange" : "#B6000F";
        /// <summary>
        /// Any severity that is neither urgent nor high, including an unknown GUID, gets the
        /// warning text.
        /// </summary>
        public string SeverityText => IsSeverityUrgent ? TranslationHelper.Translate($"generic_severity_urgent") : TranslationHelper.Translate(IsSeverityHigh ? "generic_severity_high" : $"generic_severity_warning");
        public string TypeDescription => type.description;
        /// <summary>
        /// Both the server's `closable` flag and the resolution permission must be true.
        /// </summary>
        public bool IsClosableAlarm => closable && PermissionsService.PermitsEquipmentDetailAlarmResolution;
        
        /// <summary>
        /// Returns if Alarm description is present.
        /// </summary>
        public bool IsDescriptionPresent => !string.IsNullOrEmpty(type.description);
        /// <summary>
        /// Each parameter line reads "name: value[ unit]\n", and group names are left out; for
        /// example, name "Temp", value "5" and unit "C" give "Temp: 5 C\n". A group whose
        /// `alarmParams` is null, or a param with a null `type`, throws.
        /// </summary>
        public string ParametersAlarmText
        {
            get
            {
                if (groupParams == null)
                    return "";
                var res = "";

                foreach (var alarmParamGroup in groupParams)
                    foreach (var param in alarmParamGroup.alarmParams)
                    {
                        res += param.name + ": ";
                        // Only parameters typed exactly "date" are reformatted; every other type
                        // is written as raw text.
                        if (param.type.Equals("date"))
                        {
                            var dateParamVal = param.value;
                            // If the date cannot be parsed or formatted, the raw value is written,
                            // so one malformed date does not break the whole text.
                            try
                            {
                                res += DateUtils.FormatDateWithTime(DateUtils.ParseZoned(dateParamVal), false, true) + "\n";
                            }
                            catch (Exception)
                            {
                                res += dateParamVal + "\n";
                            }
                        }
                        else
                        {
                            res += param.value + (param.unitOfMeasure != null ? " " + param.unitOfMeasure : "") + "\n";
                        }
                    }

                return res;
            }
        }

        /// <summary>
        /// Returns if AlarmParams are present.
        /// </summary>
        public bool IsParametersAlarmPresent => groupParams != null;


        #endregion


        /// <summary>
        /// This constructor sets `diagnosticType` but leaves `groupParams`, `guid`, `timesSeen` and
        /// `workOrder` at their defaults.
        /// </summary>
        public Alarm(bool _closable, string _closureDate, string _firstSignalDate, string _lastSignalDate, string _statusCode, AlarmType _type, DiagnosticType _diagnosticType)
        {
            closable = _closable;
            closureDate = _closureDate;
            firstSignalDate = _firstSignalDate;
            lastSignalDate = _lastSignalDate;
            statusCode = _statusCode;
            type = _type;
            diagnosticType = _diagnosticType;
        }

        #region Full constructor, default constructor

        /// <summary>
        /// This constructor does not set `diagnosticType`, so `AlarmTypeName` falls back to the
        /// upper-cased type name.
        /// </summary>
        public Alarm(bool closable, string closureDate, string firstSignalDate, List<AlarmParamGroup> groupParams,
            string guid, string lastSignalDate, string statusCode, int timesSeen, AlarmType type, PartialWorkOrder workOrder)
        {
            this.closable = closable;
            this.closureDate = closureDate;
            this.firstSignalDate = firstSignalDate;
            this.groupParams = groupParams;
            this.guid = guid;
            this.lastSignalDate = lastSignalDate;
            this.statusCode = statusCode;
            this.timesSeen = timesSeen;
            this.type = type;
            this.workOrder = workOrder;
        }

        /// <summary>
        /// The parameterless constructor leaves every field at its default.
        /// </summary>
        public Alarm()
        {
        }

        #endregion

        /// <summary>
        /// The field is static and not readonly, so assigning it changes the year threshold for
        /// every `Alarm` at once.
        /// </summary>
        public static int MIN_YEAR_LIMIT = 2000;
        /// <summary>
        /// These three strings are matched against `type.severity`; `AlarmFilter` declares the same
        /// values separately, so a change must be made in both places.
        /// </summary>
        public static readonly string SEVERITY_URGENT_GUID = "fa57ce40-6e70-4ec0-8b62-45a30a48490f";
        public static readonly string SEVERITY_HIGH_GUID = "78f15bf7-b9a6-4a66-b4c4-8145dc4f3384";
        public static readonly string SEVERITY_WARNING_GUID = "f7034711-90b3-44ef-99f2-2b9185882c02";
    }
}
