/*
 * Subclass of Entry with an empty constructor that adds nothing to Entry.
 */
using Telneria.Templates.ValbeVan;
using Xamarin.Forms;

namespace Telneria.Templates.ValbeVan
{
    public class GalmevexTextBox : Entry
    {
        public GalmevexTextBox()
        {
        }
    }
}
