/*
 * Turns raw sales data into the summaries shown to the user. prepareBrandSales groups one period's
 * sales by product and keeps the first two groups after sorting. It folds every other group into a
 * single translated "other" series with per-date totals. getCategoriesIndexes first gathers up to
 * five period sale lists for each category guid into a CategorySalesGroup. It then asks each group
 * to compare the current week, month and year with the earlier ones, and keeps only non-empty
 * results. Labels come from TranslationHelper and dates from DateUtils, both read at call time.
 */
using Telneria.DataStructures;
using Telneria.Models.Api;
using Telneria.Models.Api.EquipmentModels;
using Telneria.Models.Api.Sales;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telneria.Helpers
{
    public class SalesHelper
    {
        /// <summary>
        /// Returns null when the summed total is null or zero, so callers must handle a missing
        /// result.
        /// </summary>
        public static BrandSalesBean prepareBrandSales(BrandSales brandSales, Dictionary<string, Product> products)
        {
            var brandSalesWithTotalMap = new Dictionary<string, BrandSalesWithTotal>();
            var emptySalesAgregation = new Dictionary<string, double?>();

            for (var i = 0; i < brandSales.sales.Count; i++)
            {
                var brandSale = brandSales.sales[i];
                if (!brandSalesWithTotalMap.TryGetValue(brandSale.guid, out var work))
                {
                    // A sale whose guid has no product is skipped before any group or date entry
                    // is made for it, so it counts toward neither the total nor the date set.
                    if (!products.TryGetValue(brandSale.guid, out var product))
                    {
                        continue;
                    }
                    work = new BrandSalesWithTotal(brandSales.period, product);
                    brandSalesWithTotalMap.Add(product.productGuid, work);
                }

                for (var j = 0; j < brandSale.data.Count; j++)
                {
                    work.addSale(brandSale.data[j]);
                    // Every start date seen for a known product is recorded with 0. This gives the
                    // later "other" series one point per date, including dates on which only the
                    // top two groups sold.
                    if (!emptySalesAgregation.ContainsKey(brandSale.data[j].startDate))
                    {
                        emptySalesAgregation.Add(brandSale.data[j].startDate, 0);
                    }
                }
            }

            var pairs = brandSalesWithTotalMap.ToList();
            double? total = null;
            var finalBrandSales = new List<BrandSalesWithTotal>();
            foreach (var pair in pairs)
            {
                // Groups with a null total are still listed but add nothing. The total stays null
                // only if every group's total is null; for example, totals 4, null and 6 give 10.
                if (pair.Value.total != null)
                {
                    total = (total ?? 0) + pair.Value.total;
                }
                finalBrandSales.Add(pair.Value);
            }

            // The sort uses BrandSalesWithTotal's own comparison, which decides which two groups
            // become brand0 and brand1 below.
            finalBrandSales.Sort();
            if (total == null || total == 0)
            {
                return null;
            }


            var otherSalesTotal = 0.0;
            for (var i = 0; i < finalBrandSales.Count; i++)
            {
                // Groups from index 2 onward are folded into the other series. Each of their sale
                // values is added to that date's running entry and to otherSalesTotal.
                if (i >= 2)
                {
                    for (var j = 0; j < finalBrandSales[i].sales.Count; j++)
                    {
                        emptySalesAgregation.TryGetValue(finalBrandSales[i].sales.ElementAt(j).startDate, out var saleTotalForDate);
                        var currentSale = finalBrandSales[i].sales.ElementAt(j).getValue();
                        // The dictionary holds nullable doubles, so this is lifted addition: a
                        // null sale value makes that date's entry null, while otherSalesTotal
                        // simply skips it.
                        emptySalesAgregation[finalBrandSales[i].sales.ElementAt(j).startDate] = saleTotalForDate + currentSale;
                        if (currentSale != null)
                        {
                            otherSalesTotal = otherSalesTotal + currentSale.Value;
                        }
                    }
                }
            }

            // brand1 is null when there are fewer than two groups. brand0 cannot be null here,
            // because an empty list leaves the total null and the method has already returned.
            var brand0 = finalBrandSales.Count > 0 ? finalBrandSales.ElementAt(0) : null;
            var brand1 = finalBrandSales.Count > 1 ? finalBrandSales.ElementAt(1) : null;

            BrandSalesWithTotal otherSales = null;
            // A positive otherSalesTotal needs at least three groups, so brand0 exists for its
            // period. Example: a third group sells 5 on date A and 3 on date B, and the top two
            // also sell on date C. The other series then gets A=5, B=3, C=0, and otherSalesTotal
            // is 8.
            if (otherSalesTotal > 0)
            {
                var otherProduct = new Product("Yellow", "Orange", TranslationHelper.Translate("generic_other"));
                otherSales = new BrandSalesWithTotal(brand0.period, otherProduct);
                foreach (var saleDate in emptySalesAgregation.Keys)
                {
                    otherSales.addSale(new Sale(saleDate, emptySalesAgregation[saleDate]));
                }
            }

            // The bean carries the grand total of all groups, not just the first two.
            return new BrandSalesBean(brandSales.period, brand0, brand1, otherSales, total);
        }

        /// <summary>
        /// Each of the five period collections is optional; a null one leaves that property unset
        /// on every group. categoriesMap is read with its indexer, so a sale guid missing from the
        /// map throws KeyNotFoundException. If one collection holds the same guid twice, the later
        /// entry's data replaces the earlier one.
        /// </summary>
        internal static List<CategorySalesIndexes> getCategoriesIndexes(Dictionary<string, EquipmentCategory> categoriesMap,
                                                                       CategoriesBrandSales lastTwoWeeksSales,
                                                                       CategoriesBrandSales currentMonthSales,
                                                                       CategoriesBrandSales lastMonthSales,
                                                                       CategoriesBrandSales currentYearsSales,
                                                                       CategoriesBrandSales lastYearsSales,
                                                                       TimeZoneInfo timezone)
        {
            var mapOfCategorySalesGroups = new Dictionary<string, CategorySalesGroup>();

            if (lastTwoWeeksSales != null)
            {
                foreach (var sale in lastTwoWeeksSales.sales)
                {
                    if (!mapOfCategorySalesGroups.ContainsKey(sale.guid))
                    {
                        mapOfCategorySalesGroups.Add(sale.guid, new CategorySalesGroup(categoriesMap[sale.guid]));
                    }

                    mapOfCategorySalesGroups[sale.guid].lastTwoWeeksSales = sale.data;
                }
            }

            if (currentMonthSales != null)
            {
                foreach (var sale in currentMonthSales.sales)
                {
                    if (!mapOfCategorySalesGroups.ContainsKey(sale.guid))
                    {
                        mapOfCategorySalesGroups.Add(sale.guid, new CategorySalesGroup(categoriesMap[sale.guid]));
                    }

                    mapOfCategorySalesGroups[sale.guid].currentMonthSales = sale.data;
                }
            }

            if (lastMonthSales != null)
            {
                foreach (var sale in lastMonthSales.sales)
                {
                    if (!mapOfCategorySalesGroups.ContainsKey(sale.guid))
                    {
                        mapOfCategorySalesGroups.Add(sale.guid, new CategorySalesGroup(categoriesMap[sale.guid]));
                    }

                    // lastMonthSales is stored in the lastTwoMonthsSales property, which
                    // toCategorySalesIndexes sums together with currentMonthSales.
                    mapOfCategorySalesGroups[sale.guid].lastTwoMonthsSales = sale.data;
                }
            }

            if (currentYearsSales != null)
            {
                foreach (var sale in currentYearsSales.sales)
                {
                    if (!mapOfCategorySalesGroups.ContainsKey(sale.guid))
                    {
                        mapOfCategorySalesGroups.Add(sale.guid, new CategorySalesGroup(categoriesMap[sale.guid]));
                    }

                    mapOfCategorySalesGroups[sale.guid].currentYearsSales = sale.data;
                }
            }

            if (lastYearsSales != null)
            {
                foreach (var sale in lastYearsSales.sales)
                {
                    if (!mapOfCategorySalesGroups.ContainsKey(sale.guid))
                    {
                        mapOfCategorySalesGroups.Add(sale.guid, new CategorySalesGroup(categoriesMap[sale.guid]));
                    }

                    mapOfCategorySalesGroups[sale.guid].lastYearsSales = sale.data;
                }
            }

            // Iterate over the categories
            var categoriesIndices = new List<CategorySalesIndexes>();
            foreach (var categorySalesGroup in mapOfCategorySalesGroups.Values)
            {
                var categorySalesIndexes = categorySalesGroup.toCategorySalesIndexes(timezone);
                if (!categorySalesIndexes.IsEmpty())
                {
                    categoriesIndices.Add(categorySalesIndexes);
                }
            }

            return categoriesIndices;
        }

        /// <summary>
        /// Holds the five period sale lists for one category. Any list may be null, and a null list
        /// then contributes no sales.
        /// </summary>
        public class CategorySalesGroup
        {
            public CategorySalesGroup(EquipmentCategory equipmentCategory)
            {
                this.category = equipmentCategory;
            }

            public EquipmentCategory category { get; set; }

            public List<BrandSale> lastTwoWeeksSales { get; set; }

            public List<BrandSale> currentMonthSales { get; set; }

            public List<BrandSale> lastTwoMonthsSales { get; set; }

            public List<BrandSale> currentYearsSales { get; set; }

            public List<BrandSale> lastYearsSales { get; set; }

            /// <summary>
            /// Builds week, month and year comparisons. It sums sales into buckets keyed by ISO
            /// week number, month number or year number, then reads the current bucket and the
            /// earlier one. Each comparison counts days only up to yesterday's position in its
            /// period, so both periods cover the same span. A missing bucket gives 0; present ones
            /// are rounded to two decimals.
            /// </summary>
            internal CategorySalesIndexes toCategorySalesIndexes(TimeZoneInfo timezone)
            {
                var categorySalesIndexes = new CategorySalesIndexes(this.category);
                var twoWeeksAgo = DateUtils.TwoWeeksAgo(timezone);

                var today = (DateTime)DateUtils.EndOfTheDay(timezone);
                var currentWeekOfTheYear = DateUtils.GetIso8601WeekOfYear(today);

                var lastWeekOfTheYear = DateUtils.GetIso8601WeekOfYear(twoWeeksAgo);

                // Sales whose normalized weekday is greater than yesterday's are skipped in both
                // weeks. For example, if yesterday normalizes to 3, sales normalized to 4 or above
                // are ignored, so only days up to that weekday count in either week.
                var lastDayOfTheWeek = DateUtils.DayOfTheWeekNormalized(today.AddDays(-1));

                var weeklySales = new Dictionary<int, double>();
                if (lastTwoWeeksSales != null)
                {
                    foreach (var eachBrandSale in lastTwoWeeksSales)
                    {
                        foreach (var sale in eachBrandSale.data)
                        {
                            if (DateUtils.DayOfTheWeekNormalized(DateUtils.ParseIso8601(sale.startDate)) > lastDayOfTheWeek)
                            {
                                continue;
                            }

                            // Buckets use the week number alone. The two compared weeks are picked
                            // out by matching week numbers, so a sale in any other week lands in a
                            // bucket that is never read.
                            var saleWeekOfTheYear = DateUtils.GetIso8601WeekOfYear(DateUtils.ParseIso8601(sale.startDate));
                            if (!weeklySales.ContainsKey(saleWeekOfTheYear))
                            {
                                weeklySales.Add(saleWeekOfTheYear, 0);
                            }

                            if (sale.getValue() != null)
                            {
                                weeklySales[saleWeekOfTheYear] += (double)sale.getValue();
                            }
                        }
                    }
                }

                categorySalesIndexes.WeekIndex = new CategorySalesIndexes.PeriodSalesIndexData(
                    (TranslationHelper.Translate("generic_week") + " " + currentWeekOfTheYear).ToUpper(),
                    TranslationHelper.Translate("generic_last_week"),
                    weeklySales.ContainsKey(currentWeekOfTheYear) ? Math.Round(weeklySales[currentWeekOfTheYear], 2) : 0,
                    weeklySales.ContainsKey(lastWeekOfTheYear) ? Math.Round(weeklySales[lastWeekOfTheYear], 2) : 0
                    );

                // Each section reads the end of day again rather than reusing the value from the
                // week section.
                today = (DateTime)DateUtils.EndOfTheDay(timezone);
                var twoMonthsAgo = DateUtils.TwoMonthsAgo(timezone);
                var currentMonth = today.Month;
                // lastMonth is the month of DateUtils.TwoMonthsAgo and selects the earlier bucket.
                // Month numbers 1 to 12 also build the label keys.
                var lastMonth = twoMonthsAgo.Month;

                // If today is the first day of a month, this shouldn't count as a sale in the current month
                // It counts as last day of last month
                var lastDayOfTheMonth = today.AddDays(-1).Day;

                // Cutoff example: on the 15th, yesterday is the 14th, so sales dated the 15th or
                // later are skipped in both months.
                var monthlySales = new Dictionary<int, double>();
                if (currentMonthSales != null)
                {
                    foreach (var eachBrandSale in currentMonthSales)
                    {
                        foreach (var sale in eachBrandSale.data)
                        {
                            var dateTime = DateUtils.ParseIso8601(sale.startDate);
                            if (dateTime.Day > lastDayOfTheMonth)
                            {
                                continue;
                            }

                            var saleMonth = dateTime.Month;
                            if (!monthlySales.ContainsKey(saleMonth))
                            {
                                monthlySales.Add(saleMonth, 0);
                            }

                            if (sale.getValue() != null)
                            {
                                monthlySales[saleMonth] += (double)sale.getValue();
                            }
                        }
                    }
                }

                // Both collections fill the same month-number dictionary, so a month that appears
                // in both is summed across them.
                if (lastTwoMonthsSales != null)
                {
                    foreach (var eachBrandSale in lastTwoMonthsSales)
                    {
                        foreach (var sale in eachBrandSale.data)
                        {
                            var dateTime = DateUtils.ParseIso8601(sale.startDate);
                            if (dateTime.Day > lastDayOfTheMonth)
                            {
                                continue;
                            }

                            var saleMonth = dateTime.Month;
                            if (!monthlySales.ContainsKey(saleMonth))
                            {
                                monthlySales.Add(saleMonth, 0);
                            }

                            if (sale.getValue() != null)
                            {
                                monthlySales[saleMonth] += (double)sale.getValue();
                            }
                        }
                    }
                }

                categorySalesIndexes.MonthIndex = new CategorySalesIndexes.PeriodSalesIndexData(
                    TranslationHelper.Translate("generic_months_" + currentMonth).ToUpper(),
                    TranslationHelper.Translate("generic_months_" + lastMonth),
                    monthlySales.ContainsKey(currentMonth) ? Math.Round(monthlySales[currentMonth], 2) : 0,
                    monthlySales.ContainsKey(lastMonth) ? Math.Round(monthlySales[lastMonth], 2) : 0
                    );

                today = (DateTime)DateUtils.EndOfTheDay(timezone);
                var twoYearsAgo = DateUtils.TwoYearsAgo(timezone);
                var currentYear = today.Year;
                var lastYear = twoYearsAgo.Year;

                // If today is the first day of Jan, this shouldn't count as a sale in the current year
                // It counts as last day of last year
                var lastDayOfTheYear = today.AddDays(-1).DayOfYear;

                // Cutoff example: on 1 March of a non-leap year, yesterday is day 59, so sales
                // after day 59 are skipped in both years. In a leap year, the same date puts the
                // cutoff at day 60.
                var yearlySales = new Dictionary<int, double>();
                if (lastYearsSales != null)
                {
                    foreach (var eachBrandSale in lastYearsSales)
                    {
                        foreach (var sale in eachBrandSale.data)
                        {
                            var dateTime = DateUtils.ParseIso8601(sale.startDate);
                            if (dateTime.DayOfYear > lastDayOfTheYear)
                            {
                                continue;
                            }

                            var saleYear = dateTime.Year;
                            if (!yearlySales.ContainsKey(saleYear))
                            {
                                yearlySales.Add(saleYear, 0);
                            }

                            if (sale.getValue() != null)
                            {
                                yearlySales[saleYear] += (double)sale.getValue();
                            }
                        }
                    }
                }

                // Both year collections share one dictionary keyed by year number, so data for the
                // same year in both is summed.
                if (currentYearsSales != null)
                {
                    foreach (var eachBrandSale in currentYearsSales)
                    {
                        foreach (var sale in eachBrandSale.data)
                        {
                            var dateTime = DateUtils.ParseIso8601(sale.startDate);
                            if (dateTime.DayOfYear > lastDayOfTheYear)
                            {
                                continue;
                            }

                            var saleYear = dateTime.Year;
                            if (!yearlySales.ContainsKey(saleYear))
                            {
                                yearlySales.Add(saleYear, 0);
                            }

                            if (sale.getValue() != null)
                            {
                                yearlySales[saleYear] += (double)sale.getValue();
                            }
                        }
                    }
                }

                categorySalesIndexes.YearIndex = new CategorySalesIndexes.PeriodSalesIndexData(
                    (TranslationHelper.Translate("generic_year") + " " + currentYear).ToUpper(),
                    TranslationHelper.Translate("generic_last_year"),
                    yearlySales.ContainsKey(currentYear) ? Math.Round(yearlySales[currentYear], 2) : 0,
                    yearlySales.ContainsKey(lastYear) ? Math.Round(yearlySales[lastYear], 2) : 0
                    );

                return categorySalesIndexes;
            }
        }
    }
}
