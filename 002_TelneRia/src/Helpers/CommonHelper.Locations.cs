using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using ZXing;
using ZXing.Mobile;

namespace Telneria.Helpers
{
    /// <summary>The code scanner that search fields and sign-up open to read a device or equipment code.</summary>
    public static partial class CommonHelper
    {
        /// <summary>What equipment and device labels carry besides QR codes.</summary>
        private static readonly BarcodeFormat[] LabelBarcodeFormats =
        {
            BarcodeFormat.QR_CODE,
            BarcodeFormat.DATA_MATRIX,
            BarcodeFormat.CODE_128,
            BarcodeFormat.CODE_39,
            BarcodeFormat.EAN_13,
            BarcodeFormat.EAN_8
        };

        /// <summary>
        /// Opens the scanner page; the first code read closes it and is handed to onCodeScanned (on
        /// the main thread, before the page under the scanner appears again). onlyQrCode limits the
        /// scanner to QR codes (device challenges); otherwise label barcodes are read too. The task
        /// ends when the scanner page has closed, read or not.
        /// </summary>
        public static async Task LaunchQrCodeScanner(Action<string> onCodeScanned, bool onlyQrCode)
        {
            var options = new MobileBarcodeScanningOptions
            {
                PossibleFormats = onlyQrCode
                    ? new List<BarcodeFormat> { BarcodeFormat.QR_CODE }
                    : new List<BarcodeFormat>(LabelBarcodeFormats),
                TryHarder = true,
                AutoRotate = true
            };

            var scanPage = new QRCordeScanPage(options);
            var closed = new TaskCompletionSource<bool>();
            var read = 0;

            scanPage.OnScanResult += result =>
            {
                // The camera keeps reporting the same code until the page closes: only the first counts.
                if (result == null || Interlocked.Exchange(ref read, 1) == 1)
                    return;

                Device.BeginInvokeOnMainThread(async () =>
                {
                    scanPage.IsAnalyzing = false;
                    onCodeScanned?.Invoke(result.Text);
                    if (App.NavigationService.IsCurrentPage(scanPage))
                        await App.NavigationService.GoBack();
                });
            };
            scanPage.Disappearing += (sender, args) => closed.TrySetResult(read == 1);

            await App.NavigationService.NavigateAsync(scanPage);
            await closed.Task;
        }
    }
}
