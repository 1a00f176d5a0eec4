/*
 * A scanner page that routes the hardware back button through App.NavigationService. Returning
 * true stops the default back action from also running.
 */
using ZXing;
using ZXing.Mobile;
using ZXing.Net.Mobile.Forms;
using Xamarin.Forms;

namespace Telneria.Helpers
{
    public class QRCordeScanPage : ZXingScannerPage
    {
        public QRCordeScanPage(MobileBarcodeScanningOptions options = null, View customOverlay = null) : base(options, customOverlay)
        {
        }

        protected override bool OnBackButtonPressed()
        {
            App.NavigationService.GoBack(1u, true);
            return true;
        }
    }
}
