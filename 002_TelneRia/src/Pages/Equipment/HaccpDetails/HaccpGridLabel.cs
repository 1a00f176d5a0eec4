/*
 * Builds a centered, 14-point grid cell label that uses the shared plain or bold content style.
 * When a background is given, it picks black or white text based on how bright that background is.
 */
using System;
using Telneria.Styles;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Pages.Equipment.HaccpDetails
{
    internal class HaccpGridLabel : Label
    {
        public HaccpGridLabel(string text, Color? background = null, bool bold = false)
        {
            Text = text;
            // Without a background the cell is transparent and no contrast text color is set.
            BackgroundColor = background ?? Color.Transparent;
            if (background != null)
            {
                TextColor = TextColorBasedOnBgColorSimple(BackgroundColor.ToHex());
            }
            FontSize = 14;
            HorizontalTextAlignment = TextAlignment.Center;
            VerticalTextAlignment = TextAlignment.Center;

            if (!bold)
            {
                Style = (Xamarin.Forms.Style)GeneralDevicesStyle.SharedInstance["ContentStyle"];

            }
            else
            {
                Style = (Xamarin.Forms.Style)GeneralDevicesStyle.SharedInstance["ContentStyle.Bold"];
            }
        }

        private Color TextColorBasedOnBgColorSimple(string bgColor)
        {
            // Remove Hash link sign in case is existed in the parameter bgColor.
            string colorValue = bgColor[0] == '#' ? bgColor.Substring(1, 8) : bgColor;
            // ToHex gives "#AARRGGBB". Dropping the hash and then the alpha pair leaves "RRGGBB".
            colorValue = colorValue.Substring(2, 6);

            // Convert it to RGB value
            int R = int.Parse(colorValue.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
            int G = int.Parse(colorValue.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
            int B = int.Parse(colorValue.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);

            // The channels are weighted with the standard luma coefficients. For yellow #FFFFFF00
            // the sum is 255*0.299+255*0.587 = 225.9, which is above 186, so the text is black.
            // Blue gives 29.07, so the text is white.
            if ((R * 0.299 + G * 0.587 + B * 0.114) > 186)
                return Color.Black;
            return Color.White;
        }
    }
}
