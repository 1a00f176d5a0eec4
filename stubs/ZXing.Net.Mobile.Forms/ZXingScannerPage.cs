// Stand-in for ZXing.Net.Mobile.Forms (not served here): the scanner page holds a ZXingScannerView
// (and the overlay given), starts scanning when it appears and stops when it disappears, as the
// real page does; its OnScanResult is the view's.
using Xamarin.Forms;
using ZXing.Mobile;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingScannerPage : ContentPage
    {
        public ZXingScannerPage(MobileBarcodeScanningOptions options = null, View customOverlay = null)
        {
            Scanner = new ZXingScannerView
            {
                Options = options ?? MobileBarcodeScanningOptions.Default,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Scanner.OnScanResult += result => OnScanResult?.Invoke(result);
            Overlay = customOverlay;
            var grid = new Grid();
            grid.Children.Add(Scanner);
            if (customOverlay != null) grid.Children.Add(customOverlay);
            Content = grid;
        }

        public event ScanResultDelegate OnScanResult;

        /// <summary>The scanner view the page shows.</summary>
        public ZXingScannerView Scanner { get; }

        public View Overlay { get; }

        public MobileBarcodeScanningOptions Options
        {
            get => Scanner.Options;
            set => Scanner.Options = value;
        }

        public bool IsScanning
        {
            get => Scanner.IsScanning;
            set => Scanner.IsScanning = value;
        }

        public bool IsAnalyzing
        {
            get => Scanner.IsAnalyzing;
            set => Scanner.IsAnalyzing = value;
        }

        public bool IsTorchOn
        {
            get => Scanner.IsTorchOn;
            set => Scanner.IsTorchOn = value;
        }

        public Result Result => Scanner.Result;

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Scanner.IsScanning = true;
        }

        protected override void OnDisappearing()
        {
            Scanner.IsScanning = false;
            base.OnDisappearing();
        }
    }
}
