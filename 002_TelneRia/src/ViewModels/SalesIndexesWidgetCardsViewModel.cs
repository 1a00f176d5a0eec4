/*
 * Holds the list of CategorySalesIndexes behind a card widget and the index of the card shown.
 * Both properties announce changes through SetValue. The constructor writes the field directly, so
 * no notification fires for the first list.
 */
using System.Collections.Generic;
using Telneria.Models.Api.Sales;

namespace Telneria.ViewModels
{
    /// <summary>
    /// The cards of the sales index widget, one per category, and the card shown.
    /// </summary>
    public class SalesIndexesWidgetCardsViewModel : BaseViewModel
    {
        private List<CategorySalesIndexes> categories;
        private int currentIndex;

        public SalesIndexesWidgetCardsViewModel(List<CategorySalesIndexes> _categories)
        {
            categories = _categories;
        }

        public int CurrentIndex
        {
            get => currentIndex;
            set => SetValue(ref currentIndex, value);
        }

        public List<CategorySalesIndexes> Categories
        {
            get => categories;
            set => SetValue(ref categories, value);
        }

        /// <summary>
        /// True for a null list as well as for one with no items.
        /// </summary>
        internal bool IsEmpty()
        {
            return Categories == null || Categories.Count == 0;
        }
    }
}
