/*
 * Serializable state of one dispenser: its index, a selections count and a list of selection flags
 * not checked against that count.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Telneria.Models.Api.DeviceModels
{
    [DataContract]
    public class DispenserValveState
    {
        [DataMember] public int Index { get; set; }
        [DataMember] public int SelectionsNumber { get; set; }
        [DataMember] public List<bool> SelectionsState { get; set; }
    }
}
