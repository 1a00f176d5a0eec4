/*
 * Carries one named alarm parameter with its type, unit and value, all as strings, for
 * `Alarm.ParametersAlarmText` to render.
 */
using System.Runtime.Serialization;

namespace Telneria.Models.Api
{
    [DataContract]
    public class AlarmParam
    {
        [DataMember] public string name { get; set; }
        /// <summary>
        /// A type of exactly "date" makes `ParametersAlarmText` try to parse and reformat the
        /// value.
        /// </summary>
        [DataMember] public string type { get; set; }
        [DataMember] public string unitOfMeasure { get; set; }
        [DataMember] public string value { get; set; }
        public AlarmParam(string name, string type, string unitOfMeasure, string value)
        {
            this.name = name;
            this.type = type;
            this.unitOfMeasure = unitOfMeasure;
            this.value = value;
        }

        public AlarmParam()
        {
        }
    }
}
