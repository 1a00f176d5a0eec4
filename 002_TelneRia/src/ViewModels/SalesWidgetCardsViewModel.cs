/*
 * Holds the list of CategoryBrandSalesWithTotal behind a card widget and the index of the card
 * shown. Both properties announce changes through SetValue. The constructor writes the field
 * directly, so no notification fires for the first list.
 */
using System.Collections.Generic;
using Telneria.Models.Api.Sales;

namespace Telneria.ViewModels
{
    /// <summary>
    /// The cards of the sales widget, one per category, and the card shown.
    /// </summary>
    public class SalesWidgetCardsViewModel : BaseViewModel
    {
        private List<CategoryBrandSalesWithTotal> categories;
        private int currentIndex;

        public SalesWidgetCardsViewModel(List<CategoryBrandSalesWithTotal> _categories)
        {
            categories = _categories;
        }

        public int CurrentIndex
        {
            get => currentIndex;
            set => SetValue(ref currentIndex, value);
        }

        public List<CategoryBrandSalesWithTotal> Categories
        {
            get => categories;
            set => SetValue(ref categories, value);
        }

        /// <summary>
        /// A null list counts as empty, the same as a list with no items.
        /// </summary>
        internal bool IsEmpty()
        {
            return Categories == null || Categories.Count == 0;
        }
    }
}
