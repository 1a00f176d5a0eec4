/*
 * Serializable record of an installation test on a device: who certified it and when, the
 * component and device it ran against, per-flowmeter activity and consumption, per-dispenser valve
 * states, diagnostics, overall result and a link to a suggested solution action. Nothing here
 * computes; every member is a settable data member filled from the serialized payload.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Telneria.Models.Api.DeviceModels
{
    [DataContract]
    public class DeviceInstallationTestModel
    {
        /// <summary>
        /// This type does not check the length of this list against FlowmeterTestConsumptions or
        /// any count.
        /// </summary>
        [DataMember] public List<bool> ActiveFlowmeters { get; set; }
        [DataMember] public string CertificationDate { get; set; }
        [DataMember] public string CertificationGuid { get; set; }
        [DataMember] public bool Certified { get; set; }
        [DataMember] public string CertifiedByUser { get; set; }
        [DataMember] public string CertifiedByUserGuid { get; set; }
        [DataMember] public string ComponentCode { get; set; }
        [DataMember] public bool ComponentDummy { get; set; }
        [DataMember] public string ComponentGuid { get; set; }
        [DataMember] public string DeviceGuid { get; set; }
        [DataMember] public List<Diagnostic> Diagnostics { get; set; }
        [DataMember] public List<DispenserValveState> DispenserValveStates { get; set; }
        [DataMember] public string ExecutionDateFormatted { get; set; }
        [DataMember] public List<FlowmeterTestConsumption> FlowmeterTestConsumptions { get; set; }
        [DataMember] public string Guid { get; set; }
        [DataMember] public string HashCode { get; set; }
        /// <summary>
        /// Plain counts; nothing here ties them to the length of DispenserValveStates.
        /// </summary>
        [DataMember] public int MaxDispensersValveCount { get; set; }
        [DataMember] public int NumberOfDispenser { get; set; }
        [DataMember] public bool Passed { get; set; }
        [DataMember] public Result Result { get; set; }
        [DataMember] public SolutionActionLink SolutionActionLink { get; set; }
        [DataMember] public bool StillInstalledOnComponent { get; set; }
        [DataMember] public string TestType { get; set; }
    }
}
