using Xamarin.Forms;

namespace Telneria.Templates.ValbeVan
{
    /// <summary>
    /// A Wrapper of the Xamarin Forms Switch class with
    /// overridden platform specific features.
    /// </summary>
    public class GalmevexSwitch : Switch
    {
        public GalmevexSwitch()
        {
            // Only iOS gets the LightGray on color; other platforms keep the default.
            if (Device.RuntimePlatform == Device.iOS)
            {
                // Change the OnColor of the switch to LightGray (Works only for iOS)
                OnColor = Color.LightGray;
            }
        }
    }
}
