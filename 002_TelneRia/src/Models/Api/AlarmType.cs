/*
 * Describes an alarm's type: its category, description, display name, optional name format and
 * severity GUID. `Alarm` reads these to build names, colors and severity text, and four internal
 * GUIDs identify specific alarm types.
 */
using System.Runtime.Serialization;

namespace Telneria.Models.Api
{
    [DataContract]
    public class AlarmType
	{
		/// <summary>
		/// This is used as a composite format string with the diagnostic type's name at {0}; when
		/// it is null, the upper-cased `name` is shown instead.
		/// </summary>
		[DataMember] public string alarmNameFormatting { get; set; }
		[DataMember] public string categoryGuid { get; set; }
		[DataMember] public string categoryName { get; set; }
		[DataMember] public string description { get; set; }
		[DataMember] public string guid { get; set; }
		[DataMember] public string name { get; set; }
		/// <summary>
		/// This is a GUID string compared exactly with `Alarm.SEVERITY_*_GUID`; any other value is
		/// shown as a warning with dark red text.
		/// </summary>
		[DataMember] public string severity { get; set; }
		
		/// <summary>
		/// These fixed type GUIDs are internal, so only code in this assembly can compare `guid`
		/// against them.
		/// </summary>
		internal static readonly string TEMPERATURE_PROBE_FAILURE = "22a053ba-cfab-11e9-bd1e-941882820f48";
		internal static readonly string TEMPERATURE_PROBE_OUT_OF_RANGE = "d116a2a8-cf0d-11e9-8c94-941882820f48";
		internal static readonly string SWITCH_OPEN_FOR_LONG_TIME = "82d81aaa-cf20-11e9-8c94-941882820f48";
		internal static readonly string DOOR_OPEN_FOR_LONG_TIME = "04886ade-cfc9-11e9-b5bc-941882820f48";
		
        public AlarmType(string alarmNameFormatting, string categoryGuid, string categoryName, string description, string guid, string name, string severity)
        {
            this.alarmNameFormatting = alarmNameFormatting;
            this.categoryGuid = categoryGuid;
            this.categoryName = categoryName;
            this.description = description;
            this.guid = guid;
            this.name = name;
            this.severity = severity;
        }

        public AlarmType()
        {
        }
	}
}
