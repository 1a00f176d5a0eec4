/*
 * Couples a RankType with an optional RankValue and turns a top-three position into a medal icon
 * name. Medal calls HasMedal, so the two always agree on which positions earn a medal.
 */
using Telneria.Annotations;

namespace Telneria.Models.Api.Sales
{
    [System.Runtime.Serialization.DataContract]
    public class Rank
    {

        [System.Runtime.Serialization.DataMember]
        public RankType rankType { set; get; }
        [System.Runtime.Serialization.DataMember]
        [CanBeNull]
        public RankValue rankValue { set; get; }

        /// <summary>
        /// The test is only an upper bound, so a position of 0 or below also passes.
        /// </summary>
        public bool HasMedal => rankValue != null && rankValue.position <= 3;

        public string Medal
        {
            get
            {
                if (rankValue == null)
                    return null;

                var position = rankValue.position;
                if (!HasMedal)
                    return null;

                // Positions 1 and 2 map to their own icons; every other position that passed
                // HasMedal, such as 3, gets the bronze one.
                if (position == 1)
                    return "ic_gold_medal";
                else if (position == 2)
                    return "ic_silver_medal";
                else return "ic_bronze_medal";
            }
        }


    }
}
