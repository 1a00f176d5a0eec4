/*
 * Serializable record pairing one component's index, logo link and Dispenser.Type category with
 * the list of consumption tests recorded for it.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Telneria.Models.Api.DeviceModels
{
    [DataContract]
    public class ComponentConsumption
    {
        [DataMember] public int ComponentIndex { get; set; }
        [DataMember] public ComponentLogo ComponentLogo { get; set; }
        [DataMember] public List<ConsumptionTest> ConsumptionTests { get; set; }
        [DataMember] public Dispenser.Type ComponentType { get; set; }
    }
}
