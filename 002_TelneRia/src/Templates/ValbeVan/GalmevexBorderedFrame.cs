/*
 * A Frame subclass whose constructor applies the shared "BorderedCardStyle" style from
 * GeneralDevicesStyle.SharedInstance.
 */
using Xamarin.Forms;
using Telneria.Styles;

namespace Telneria.Templates.ValbeVan
{
    public class GalmevexBorderedFrame : Frame
    {
        public GalmevexBorderedFrame()
        {
            Style = (Style)GeneralDevicesStyle.SharedInstance["BorderedCardStyle"];
        }
    }
}
