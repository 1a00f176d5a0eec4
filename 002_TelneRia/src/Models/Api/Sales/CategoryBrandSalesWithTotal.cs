using System;
using System.Globalization;
using Telneria.Helpers;
using Telneria.Models.Api.EquipmentModels;

namespace Telneria.Models.Api.Sales
{
    /// <summary>
    /// One card of the sales widget: a category's brand sales with its three rankings (among
    /// locations of the same type, overall, and nearby).
    /// </summary>
    public class CategoryBrandSalesWithTotal
    {
        public CategoryBrandSalesWithTotal(EquipmentCategory category, BrandSalesBean brandSales, Rank rank1, Rank rank2, Rank rank3, string locationTypeName)
        {
            Category = category;
            BrandSales = brandSales;
            Rank1 = rank1;
            Rank2 = rank2;
            Rank3 = rank3;
            LocationTypeName = locationTypeName;
        }

        public EquipmentCategory Category { get; }

        public BrandSalesBean BrandSales { get; }

        /// <summary>
        /// The rank among locations of the same type.
        /// </summary>
        public Rank Rank1 { get; }

        /// <summary>
        /// The rank among all locations.
        /// </summary>
        public Rank Rank2 { get; }

        /// <summary>
        /// The rank among nearby locations.
        /// </summary>
        public Rank Rank3 { get; }

        public string LocationTypeName { get; }

        public string SalesWidgetTitle => (TranslationHelper.Translate("widget_sales_title") + " " + Category?.name).Trim();

        public string TotalText => TranslationHelper.Translate("generic_total") + ": "
            + Math.Round(BrandSales?.total ?? 0, 2).ToString(CultureInfo.InvariantCulture) + " " + SaleUnitOfMeasureShort;

        public string SaleUnitOfMeasureShort => Category?.SalesUnitOfMeasure;

        public string AxisTitle => SaleUnitOfMeasureShort;

        public string LocationTypeRankText => TranslationHelper.Translate("widget_sales_rank_location_type") + " " + LocationTypeName;

        public string OverallRankText => TranslationHelper.Translate("widget_sales_rank_overall");

        public string AroundRankText => TranslationHelper.Translate("widget_sales_rank_around");

        /// <summary>
        /// The same sales by day of the week, for the weekly sales widget.
        /// </summary>
        public CategoryWeekSales toCategoryWeekSales()
        {
            return new CategoryWeekSales(Category, BrandSales.DailyTotals());
        }
    }
}
