/*
 * Serializable result of a consumption reading test on one device component, identified by
 * component and device GUIDs, carrying per-component consumption data, diagnostic readings, a pass
 * flag and a display-ready execution date.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Telneria.Models.Api.DeviceModels
{
    [DataContract]
    public class ConsumptionReadingTest
    {
        [DataMember] public string ComponentCode { get; set; }
        [DataMember] public List<ComponentConsumption> ComponentConsumptions { get; set; }
        [DataMember] public bool ComponentDummy { get; set; }
        [DataMember] public string ComponentGuid { get; set; }
        [DataMember] public string DeviceGuid { get; set; }
        /// <summary>
        /// Uses the Diagnostics class, whose entries are name, unit and value triples.
        /// </summary>
        [DataMember] public List<Diagnostics> Diagnostics { get; set; }
        [DataMember] public string ExecutionDateFormatted { get; set; }
        [DataMember] public string Guid { get; set; }
        [DataMember] public bool Passed { get; set; }
        [DataMember] public string TestType { get; set; }
        [DataMember] public bool UseSyrup { get; set; }
    }
}
