/*
 * Gives a sale period as start and end date strings; timeGranularity is private and has no
 * DataMember attribute, so a data contract serializer neither reads nor writes it.
 */
namespace Telneria.Models.Api.Sales
{
    [System.Runtime.Serialization.DataContract]
    public class SalePeriod
    {

        public enum TimeGranularity
        {
            YEARLY, QUATERLY, MONTHLY, WEEKLY, DAILY, HOURLY
        }


        [System.Runtime.Serialization.DataMember]
        public string endDate { set; get; }
        [System.Runtime.Serialization.DataMember]
        public string startDate { set; get; }
        TimeGranularity timeGranularity { set; get; }
    }
}
