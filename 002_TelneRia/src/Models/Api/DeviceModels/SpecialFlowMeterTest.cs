/*
 * Serializable result of a special flowmeter test on one device component, identified by component
 * and device GUIDs, with diagnostics, per-flowmeter test data, free-text notes, a pass flag, a
 * syrup flag and a display-ready execution date. Diagnostics entries use the name, unit and value
 * shape of the Diagnostics class.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Telneria.Models.Api.DeviceModels
{
    [DataContract]
    public class SpecialFlowMeterTest
    {
        [DataMember] public string ComponentCode { get; set; }
        [DataMember] public bool ComponentDummy { get; set; }
        [DataMember] public string ComponentGuid { get; set; }
        [DataMember] public string DeviceGuid { get; set; }
        [DataMember] public List<Diagnostics> Diagnostics { get; set; }
        [DataMember] public string ExecutionDateFormatted { get; set; }
        [DataMember] public List<FlowmetersTest> FlowmetersTest { get; set; }
        [DataMember] public string Guid { get; set; }
        [DataMember] public string Notes { get; set; }
        [DataMember] public bool Passed { get; set; }
        [DataMember] public string TestType { get; set; }
        [DataMember] public bool UseSyrup { get; set; }
    }
}
