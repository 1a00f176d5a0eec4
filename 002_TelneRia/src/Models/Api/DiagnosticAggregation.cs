/*
 * Pairs an aggregation function with the index of the diagnostic parameter it applies to, plus the
 * resulting value in data.
 */
using System.Runtime.Serialization;
namespace Telneria.Models.Api
{
    public class DiagnosticAggregation
    {
        public enum Aggregation
        {
            SUM, COUNT, MIN, AVG, MAX, FIRST, LAST
        }

        public DiagnosticAggregation() { }
        /// <summary>
        /// The parameterless constructor leaves data null and the function at SUM, the enum's first
        /// member.
        /// </summary>
        public DiagnosticAggregation(Aggregation aggregationFunction, int paramIndex)
        {
            this.aggregationFunction = aggregationFunction;
            this.paramIndex = paramIndex;
        }

        [DataMember]
        public Aggregation aggregationFunction { get; set; }

        [DataMember]
        public int paramIndex { get; set; }

        [DataMember]
        public DiagnosticValue data { get; set; }
    }
}
