/*
 * Builds a photo tile from the floating action button, passing tap and long-press handlers
 * straight through with fixed numeric arguments.
 */
using System;
using Xamarin.Forms;

namespace Telneria.Pages.Equipment.Widget.EquipmentPhoto
{
    public class EquipmentPhotoItem : Templates.FloatingActionButton
    {
        public EquipmentPhotoItem(ImageSource source, EventHandler onTap, EventHandler onLongPress) : base(source, onTap, onLongPress, 50d, 20d, 12d)
        {
            // Filling both axes stretches the photo across the whole button.
            ImageHorizontalOptions = LayoutOptions.FillAndExpand;
            ImageVerticalOptions = LayoutOptions.FillAndExpand;
        }
    }
}
