/*
 * Groups a named list of `AlarmParam` items inside an `Alarm`.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Telneria.Models.Api
{
    [DataContract]
    public class AlarmParamGroup
    {
        /// <summary>
        /// `Alarm.ParametersAlarmText` iterates this list without a null check.
        /// </summary>
        [DataMember] public List<AlarmParam> alarmParams { get; set; }
        [DataMember] public string name { get; set; }
        public AlarmParamGroup(List<AlarmParam> alarmParams, string name)
        {
            this.alarmParams = alarmParams;
            this.name = name;
        }

        public AlarmParamGroup()
        {
        }
    }
}
