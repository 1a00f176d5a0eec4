/*
 * Turns the inherited entry and its labels white so the field can be read on red pages.
 */
using System.Linq;
using Xamarin.Forms;

namespace Telneria.Templates
{
    /// <summary>An EntryWithError in white, for the red pages (login).</summary>
    public class EntryWithErrorForRedBackground : EntryWithError
    {
        public EntryWithErrorForRedBackground()
        {
            Entry.TextColor = Color.White;
            Entry.PlaceholderColor = Color.WhiteSmoke;
            // Only Label views directly inside the stack are recoloured, and the cast throws if
            // Content is not a StackLayout.
            foreach (var label in ((StackLayout)Content).Children.OfType<Label>())
                label.TextColor = Color.White;
        }
    }
}
