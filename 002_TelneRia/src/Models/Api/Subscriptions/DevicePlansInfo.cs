/*
 * Groups one device entity's current Plan, next Plan, available PlanOptions, and product code and
 * name. These are public fields rather than properties, and DataMember marks them for the data
 * contract serializer just the same.
 */
using System;
using System.Collections.Generic;

namespace Telneria.Models.Api.Subscriptions
{
    [System.Runtime.Serialization.DataContract]
    public class DevicePlansInfo
    {
        [System.Runtime.Serialization.DataMember]
        public string EntityName;
        [System.Runtime.Serialization.DataMember]
        public string Guid;
        [System.Runtime.Serialization.DataMember]
        public Plan NextPlan;
        [System.Runtime.Serialization.DataMember]
        public Plan Plan;
        [System.Runtime.Serialization.DataMember]
        public List<PlanOption> PlanOptions;
        [System.Runtime.Serialization.DataMember]
        public string ProductCode;
        [System.Runtime.Serialization.DataMember]
        public string ProductName;

    }
}
