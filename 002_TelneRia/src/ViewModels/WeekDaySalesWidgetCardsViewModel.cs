/*
 * Holds the per-category week sales shown as cards and the index of the current card. Both raise
 * change notices through SetValue.
 */
using System.Collections.Generic;
using Telneria.Helpers;
using Telneria.Models.Api.Sales;

namespace Telneria.ViewModels
{
    public class WeekDaySalesWidgetCardsViewModel : BaseViewModel
    {
        private List<CategoryWeekSales> categories;
        private int currentIndex;

        public WeekDaySalesWidgetCardsViewModel(List<CategoryWeekSales> _categories)
        {
            categories = _categories;
        }

        public int CurrentIndex
        {
            get => currentIndex;
            set => SetValue(ref currentIndex, value);
        }

        public List<CategoryWeekSales> Categories
        {
            get => categories;
            set => SetValue(ref categories, value);
        }

        internal bool IsEmpty()
        {
            // Needs a non-null list: a null passed to the constructor or the setter makes this
            // throw.
            return Categories.Count == 0;
        }
    }
}
