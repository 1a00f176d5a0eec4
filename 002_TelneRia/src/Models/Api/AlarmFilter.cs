/*
 * Describes an alarm query with a date range, severity GUIDs and status codes, and `IsEmpty`
 * reports when none of those criteria is set. The static status codes double as the meaning of
 * `Alarm.statusCode`.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Telneria.Models.Api
{
    [DataContract]
    public class AlarmFilter
    {
        public static string SEVERITY_URGENT_GUID = "fa57ce40-6e70-4ec0-8b62-45a30a48490f";
        public static string SEVERITY_HIGH_GUID = "78f15bf7-b9a6-4a66-b4c4-8145dc4f3384";
        public static string SEVERITY_WARNING_GUID = "f7034711-90b3-44ef-99f2-2b9185882c02";
        
        /// <summary>
        /// The order of these codes matters: `Alarm.CircleColor` treats every code above `MANAGED`
        /// as a closed state.
        /// </summary>
        public static int NOT_MANAGED = 0;
        public static int MANAGED = 1;
        public static int RECENTLY_CLOSED = 2;
        public static int CLOSED = 3;
        
        [DataMember] public string beginDate { get; set; }
        [DataMember] public string endDate { get; set; }
        [DataMember] public string guid { get; set; }
        [DataMember] public List<string> severityList { get; set; }
        [DataMember] public List<int> statuses { get; set; }
        
        /// <summary>
        /// Only the two dates are required; guid, severities and statuses default to null.
        /// </summary>
        public AlarmFilter(string beginDate, string endDate, string guid = null, List<string> severityList = null, List<int> statuses = null)
        {
            this.beginDate = beginDate;
            this.endDate = endDate;
            this.guid = guid;
            this.severityList = severityList;
            this.statuses = statuses;
        }

        /// <summary>
        /// `guid` is not checked, so a filter that sets only `guid` still counts as empty; a null
        /// list and an empty list are treated alike.
        /// </summary>
        public bool IsEmpty()
        {
            return beginDate == null && endDate == null && (severityList == null || severityList.Count == 0) && (statuses == null || statuses.Count == 0);
        }
    }
}
