using System.Runtime.Serialization;

namespace Telneria.Models.Api.DeviceModels
{
    /// <summary>The parts of a device test's detail that no page reads yet: kept as the server sends them.</summary>
    [DataContract]
    public class ConsumptionTest
    {
    }

    [DataContract]
    public class FlowmeterTestConsumption
    {
    }

    [DataContract]
    public class FlowmetersTest
    {
    }

    [DataContract]
    public class Result
    {
    }
}
