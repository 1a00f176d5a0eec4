using System.Runtime.Serialization;

namespace Telneria.Models.Api.Filters
{
    /// <summary>
    /// The aggregation a DiagnosticFilter asks for (DiagnosticFilter.cs imports this type with
    /// "using static" for its Aggregation): function and parameter, as Api.DiagnosticAggregation
    /// sends them.
    /// </summary>
    [DataContract]
    public class DiagnosticAggregation
    {
        public enum Aggregation
        {
            SUM, COUNT, MIN, AVG, MAX, FIRST, LAST
        }

        public DiagnosticAggregation(Aggregation aggregationFunction, int paramIndex)
        {
            this.aggregationFunction = aggregationFunction;
            this.paramIndex = paramIndex;
        }

        [DataMember]
        public Aggregation aggregationFunction { get; set; }

        [DataMember]
        public int paramIndex { get; set; }
    }
}
