using System.Runtime.Serialization;
using Telneria.Models.Api.Sales;

namespace Telneria.Models.Api.LocationsModels
{
    /// <summary>
    /// Ranks locations by the sales (or empty days) of one equipment category over a period;
    /// rankValue keeps only some, e.g. "&gt; 0.40" (rank from 0 to 1).
    /// </summary>
    [DataContract]
    public class LocationRank
    {
        public LocationRank(string endPeriod, string equipmentCategoryGuid, string startPeriod, string rankValue,
            RankType.RankTipology rankType)
        {
            this.endPeriod = endPeriod;
            this.equipmentCategoryGuid = equipmentCategoryGuid;
            this.startPeriod = startPeriod;
            this.rankValue = rankValue;
            this.rankType = rankType;
        }

        [DataMember]
        public string startPeriod { get; set; }

        [DataMember]
        public string endPeriod { get; set; }

        [DataMember]
        public string equipmentCategoryGuid { get; set; }

        [DataMember]
        public string rankValue { get; set; }

        [DataMember]
        public RankType.RankTipology rankType { get; set; }
    }

    /// <summary>Keeps the locations within radius km of a point.</summary>
    [DataContract]
    public class NearestSearch
    {
        [DataMember]
        public double latitude { get; set; }

        [DataMember]
        public double longitude { get; set; }

        [DataMember]
        public int radius { get; set; }
    }
}
