/*
 * Holds one ranking result: the number of competitors, the position among them, and two double
 * measures named rank and score. Rank reads position from here to pick medals.
 */
using Telneria.Annotations;

namespace Telneria.Models.Api.Sales
{
    [System.Runtime.Serialization.DataContract]
    public class RankValue
    {

        [System.Runtime.Serialization.DataMember]
        public int competitors { set; get; }
        [System.Runtime.Serialization.DataMember]
        public int position { set; get; }
        [System.Runtime.Serialization.DataMember]
        public double rank { set; get; }
        [System.Runtime.Serialization.DataMember]
        public double score { set; get; }

    }
}
