using System.Threading.Tasks;
using Xamarin.Forms;

namespace Telneria.Pages.Locations.LocationMap.OverlayWidgets
{
    /// <summary>
    /// A small card drawn over the locations map that can be faded in and out as the map's
    /// switches change.
    /// </summary>
    public abstract class OverlayWidget : ContentView
    {
        private const uint FADE_MS = 250;

        protected OverlayWidget()
        {
            Padding = new Thickness(8, 4);
            BackgroundColor = Color.White.MultiplyAlpha(0.9);
        }

        /// <summary>Shows the widget, fading it in.</summary>
        public void Appear()
        {
            ViewExtensions.CancelAnimations(this);
            IsVisible = true;
            _ = this.FadeTo(1, FADE_MS);
        }

        /// <summary>Fades the widget out, then hides it.</summary>
        public async void Disappear()
        {
            ViewExtensions.CancelAnimations(this);
            await this.FadeTo(0, FADE_MS);
            // Appear may have been called while fading.
            if (Opacity == 0)
                IsVisible = false;
        }

        protected static Label NewLabel(bool bold = false)
        {
            return new Label
            {
                FontSize = 12,
                TextColor = Color.Black,
                FontAttributes = bold ? FontAttributes.Bold : FontAttributes.None,
                VerticalTextAlignment = TextAlignment.Center
            };
        }
    }
}
