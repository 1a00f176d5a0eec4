/*
 * Holds one alarm mapping entry and converts it into the configuration model type.
 */
using System.Runtime.Serialization;
using Telneria.Models.Api.Configuration;

namespace Telneria.Models.Api
{
    [DataContract]
    internal class AlarmTypeEntry
    {
        [DataMember] public string alarmCode;
        [DataMember] public string manufacturerCode;
        [DataMember] public string source;
        [DataMember] public string target;

        /// <summary>
        /// Only `alarmCode` and `target` carry over; `manufacturerCode` and `source` are dropped,
        /// and the first argument is always null.
        /// </summary>
        public DiagnosticDataConfigurationAlarm toDiagnosticDataConfigurationAlarm() =>
            new DiagnosticDataConfigurationAlarm(null, new DataConfigurationAlarm(alarmCode, target));
    }
}
