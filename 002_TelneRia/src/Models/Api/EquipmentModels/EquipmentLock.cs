using System.Runtime.Serialization;

namespace Telneria.Models.Api.EquipmentModels
{
    /// <summary>
    /// Whether an equipment is locked (its dispensing blocked) and why.
    /// </summary>
    [DataContract]
    public class EquipmentLock
    {
        [DataMember] public bool locked { get; set; }

        [DataMember] public LockReason reason { get; set; }

        /// <summary>
        /// When the lock was set (ISO 8601), or null.
        /// </summary>
        [DataMember] public string date { get; set; }
    }

    /// <summary>
    /// A reason an equipment can be locked for (e.g. unpaid invoice, maintenance).
    /// </summary>
    [DataContract]
    public class LockReason
    {
        [DataMember] public string guid { get; set; }

        [DataMember] public string name { get; set; }

        public override string ToString() => name;
    }
}
