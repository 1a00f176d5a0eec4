using System;
using System.Collections.Generic;
using System.Linq;

namespace Telneria.Models.Api.Sales
{
    /// <summary>
    /// The sales of an equipment over a period as the sales widget shows them: the two best brands,
    /// every other brand merged into a third series, and the total.
    /// </summary>
    public class BrandSalesBean
    {
        public BrandSalesBean(SalePeriod period, BrandSalesWithTotal bestBrand, BrandSalesWithTotal secondBrand, BrandSalesWithTotal thirdBrand, double? total)
        {
            this.period = period;
            BestBrand = bestBrand;
            SecondBrand = secondBrand;
            ThirdBrand = thirdBrand;
            this.total = total;

            foreach (var brand in Brands)
            {
                brand.SetShareOf(total);
            }
        }

        public SalePeriod period { get; }

        public BrandSalesWithTotal BestBrand { get; }

        public BrandSalesWithTotal SecondBrand { get; }

        /// <summary>
        /// Every brand after the second, merged; null when there are at most two brands.
        /// </summary>
        public BrandSalesWithTotal ThirdBrand { get; }

        public double? total { get; }

        public bool HasBest => BestBrand != null;

        public bool HasSecond => SecondBrand != null;

        public bool HasThird => ThirdBrand != null;

        /// <summary>
        /// The brands present, best first.
        /// </summary>
        public IEnumerable<BrandSalesWithTotal> Brands =>
            new[] { BestBrand, SecondBrand, ThirdBrand }.Where(b => b != null);

        /// <summary>
        /// The first day with a sale (the chart's left end).
        /// </summary>
        public DateTime MinDate => AllSales.Any() ? AllSales.Min(s => s.StartDate) : DateTime.Today;

        /// <summary>
        /// The last day with a sale (the chart's right end).
        /// </summary>
        public DateTime MaxDate => AllSales.Any() ? AllSales.Max(s => s.StartDate) : DateTime.Today;

        private IEnumerable<Sale> AllSales => Brands.SelectMany(b => b.sales).Where(s => s.startDate != null);

        /// <summary>
        /// The sum of every brand's sales per day, in date order.
        /// </summary>
        public List<Sale> DailyTotals()
        {
            return AllSales
                .GroupBy(s => s.StartDate.Date)
                .OrderBy(g => g.Key)
                .Select(g => new Sale(g.First().startDate, g.Sum(s => s.getValue() ?? 0)))
                .ToList();
        }
    }
}
