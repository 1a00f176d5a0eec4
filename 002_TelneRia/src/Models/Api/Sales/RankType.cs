/*
 * Describes what a rank is measured over and of which kind: over picks a Domain, overFilter
 * narrows it as free text, type picks the RankTipology, and params holds the RankParams; the @
 * lets the keyword params serve as a name.
 */
namespace Telneria.Models.Api.Sales
{
    [System.Runtime.Serialization.DataContract]
    public class RankType
    {

        public enum Domain
        {
            ALL, LOC_TYPE, NEAR, IN_LOC
        }

        public enum RankTipology
        {
            SALES,
            EMPTY_SPEED
        }

        [System.Runtime.Serialization.DataMember]
        public Domain over { set; get; }
        [System.Runtime.Serialization.DataMember]
        public string overFilter { set; get; }
        [System.Runtime.Serialization.DataMember]
        public RankTipology type { set; get; }
        [System.Runtime.Serialization.DataMember]
        public RankParams @params { set; get; }

    }
}
