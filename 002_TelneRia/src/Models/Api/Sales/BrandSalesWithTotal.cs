using System;
using System.Collections.Generic;
using System.Globalization;

namespace Telneria.Models.Api.Sales
{
    /// <summary>
    /// The sales of one brand (product) over a period, with their total; sorts by total, largest first.
    /// </summary>
    public class BrandSalesWithTotal : IComparable<BrandSalesWithTotal>
    {
        public BrandSalesWithTotal(SalePeriod period, Product brand)
        {
            this.period = period;
            Brand = brand;
            sales = new List<Sale>();
        }

        public SalePeriod period { get; }

        public Product Brand { get; }

        public List<Sale> sales { get; }

        /// <summary>
        /// The sum of the sales that have a value; null while none has.
        /// </summary>
        public double? total { get; private set; }

        /// <summary>
        /// The share of the brand in the total of all brands shown, e.g. "42%"; set by BrandSalesBean.
        /// </summary>
        public string Percentage { get; set; }

        public List<Sale> Sales => sales;

        public void addSale(Sale sale)
        {
            sales.Add(sale);
            var value = sale.getValue();
            if (value != null)
            {
                total = (total ?? 0) + value.Value;
            }
        }

        /// <summary>
        /// Sets Percentage from the total of all brands.
        /// </summary>
        public void SetShareOf(double? allBrandsTotal)
        {
            if (allBrandsTotal == null || allBrandsTotal == 0)
            {
                Percentage = "0%";
                return;
            }

            Percentage = Math.Round((total ?? 0) * 100 / allBrandsTotal.Value).ToString(CultureInfo.InvariantCulture) + "%";
        }

        public int CompareTo(BrandSalesWithTotal other)
        {
            if (other == null)
            {
                return -1;
            }

            return (other.total ?? double.MinValue).CompareTo(total ?? double.MinValue);
        }
    }
}
