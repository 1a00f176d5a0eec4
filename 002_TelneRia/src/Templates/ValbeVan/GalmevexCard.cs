/*
 * A MR.Gestures Frame whose constructor applies the shared BaseCardView2 style from
 * GeneralDevicesStyle.
 */
using System.Drawing.Drawing2D;
using Telneria.Styles;
using Xamarin.Forms;

namespace Telneria.Templates.ValbeVan
{
    public class GalmevexCard : MR.Gestures.Frame
    {
        public GalmevexCard()
        {
            // Card styles
            Style = (Style)GeneralDevicesStyle.SharedInstance["BaseCardView2"];  
        }
    }
}
