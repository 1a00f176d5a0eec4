/*
 * Holds one stock reading, with stock against capacity and a percentage. The dates are kept as the
 * unparsed strings that come from the API.
 */
using System.Runtime.Serialization;

namespace Telneria.Models.Api
{
    [DataContract]
    public class StockLevel
    {
        public StockLevel(int capacity, string date, string localDate, int stock, double stockPercent)
        {
            this.capacity = capacity;
            this.date = date;
            this.localDate = localDate;
            this.stock = stock;
            this.stockPercent = stockPercent;
        }

        /// <summary>
        /// Creates an empty instance whose properties are then set one by one.
        /// </summary>
        public StockLevel()
        {
        }

        [DataMember]
        public int capacity { get; set; }

        [DataMember]
        public string date { get; set; }

        [DataMember]
        public string localDate { get; set; }

        [DataMember]
        public int stock { get; set; }

        [DataMember]
        public double stockPercent { get; set; }
    }
}
