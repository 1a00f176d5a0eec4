/*
 * Serializable alarm settings of a data configuration: the active alarms and their parameters,
 * plus a position lookup by alarm type and string constants naming parameter meanings.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Telneria.ViewModels;
using System.Linq;

namespace Telneria.Models.Api.Configuration {
    [DataContract]
    public class DataConfigurationAlarms {
        [DataMember]
        public List<DataConfigurationAlarm> active { get; set; }

        /// <summary>
        /// The @ escapes the keyword, so the member's name is params.
        /// </summary>
        [DataMember]
        public List<DataConfigurationAlarmParam> @params { get; set; }

        /// <summary>
        /// Scans active in order and returns the index of the first alarm whose alarmType equals
        /// the argument, or -1 when none match; active must be non-null. For example, types [A, B,
        /// B] searched for B give 1.
        /// </summary>
        public int getAlarmPosition(string alarmGuid)
        {
            for (int i=0;i<active.Count;i++)
            {
                if (active.ElementAt(i).alarmType == alarmGuid)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Each constant's value is identical to its name, so it compares directly with a plain
        /// string such as a parameter's meaning.
        /// </summary>
        public class AlarmMeaning {
            public const string TIME_TO_WAIT_BEFORE_START_MONITORING_FOR_FAILURE = "TIME_TO_WAIT_BEFORE_START_MONITORING_FOR_FAILURE";
            public const string TIME_TO_WAIT_BEFORE_START_MONITORING = "TIME_TO_WAIT_BEFORE_START_MONITORING";
            public const string FAILURE_MONITORING_DELTA_TIME = "FAILURE_MONITORING_DELTA_TIME";
            public const string LOW_TEMP_LIMIT = "LOW_TEMP_LIMIT";
            public const string LOW_TEMP_MONITORING_DELTA_TIME = "LOW_TEMP_MONITORING_DELTA_TIME";
            public const string HIGH_TEMP_LIMIT = "HIGH_TEMP_LIMIT";
            public const string HIGH_TEMP_MONITORING_DELTA_TIME = "HIGH_TEMP_MONITORING_DELTA_TIME";
            public const string LOW_LOGIC_LEVEL_MONITORING_DELTA_TIME = "LOW_LOGIC_LEVEL_MONITORING_DELTA_TIME";
            public const string HIGH_LOGIC_LEVEL_MONITORING_DELTA_TIME = "HIGH_LOGIC_LEVEL_MONITORING_DELTA_TIME";
            public const string CALIBRATION_VALUE = "CALIBRATION_VALUE";
        }
    }
}
