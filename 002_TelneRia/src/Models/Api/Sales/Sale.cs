/*
 * Represents one sale sample with date strings and a value taken from quantity, or from
 * consumption when quantity is missing. toWeekSale converts it into the week-based record that
 * CategoryWeekSales uses.
 */
using Telneria.Helpers;
using System;

namespace Telneria.Models.Api.Sales
{
    [System.Runtime.Serialization.DataContract]
    public class Sale
    {

        public Sale(string _startDate, double? _quantity)
        {
            this.startDate = _startDate;
            this.quantity = _quantity;
        }

        [System.Runtime.Serialization.DataMember]
        int? consumption { set; get; }
        [System.Runtime.Serialization.DataMember]
        public string endDate { set; get; }
        [System.Runtime.Serialization.DataMember]
        double? quantity { set; get; }
        [System.Runtime.Serialization.DataMember]
        public string startDate { set; get; }

        public double? Value => getValue();

        public DateTime StartDate => DateUtils.ParseIso8601(startDate);

        /// <summary>
        /// Prefers quantity and only then consumption, widening the int to double: quantity 2.5
        /// gives 2.5, quantity null with consumption 7 gives 7.0, and both null give null.
        /// </summary>
        internal double? getValue()
        {
            double? value = quantity;
            if (value != null)
                return quantity;

            int? consumption = this.consumption;
            if (consumption == null)
                return value;

            else return consumption;
        }

        internal CategoryWeekSales.WeekDaySales.WeekSale toWeekSale()
        {
            // StartDate parses the string on every read, so it is read once into a local and
            // reused for the date, the week text and the weekday.
            var date = StartDate;
            return new CategoryWeekSales.WeekDaySales.WeekSale(Value, date, DateUtils.WeekOfYearText(date), date.DayOfWeek);
        }

    }
}
