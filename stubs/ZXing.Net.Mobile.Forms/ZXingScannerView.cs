// Stand-in for ZXing.Net.Mobile.Forms (not served here): the scanner view. When scanning starts
// (IsScanning becomes true, or IsAnalyzing becomes true while scanning), it waits the options'
// initial delay, decodes the image of ZXing.Mobile.ScanSource.ImagePath with the served ZXing.Net
// and, still scanning and analyzing, raises OnScanResult once with the real Result, on a
// background thread as the real camera does. ScanImage(path) does the same for a given image.
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using ZXing.Mobile;

namespace ZXing.Net.Mobile.Forms
{
    public delegate void ScanResultDelegate(Result result);

    public class ZXingScannerView : View
    {
        public static readonly BindableProperty OptionsProperty = BindableProperty.Create(
            nameof(Options), typeof(MobileBarcodeScanningOptions), typeof(ZXingScannerView),
            defaultValueCreator: _ => MobileBarcodeScanningOptions.Default);

        public static readonly BindableProperty IsScanningProperty = BindableProperty.Create(
            nameof(IsScanning), typeof(bool), typeof(ZXingScannerView), false, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((ZXingScannerView)b).OnScanStateChanged());

        public static readonly BindableProperty IsAnalyzingProperty = BindableProperty.Create(
            nameof(IsAnalyzing), typeof(bool), typeof(ZXingScannerView), true, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((ZXingScannerView)b).OnScanStateChanged());

        public static readonly BindableProperty IsTorchOnProperty = BindableProperty.Create(
            nameof(IsTorchOn), typeof(bool), typeof(ZXingScannerView), false, BindingMode.TwoWay);

        public static readonly BindableProperty ResultProperty = BindableProperty.Create(
            nameof(Result), typeof(Result), typeof(ZXingScannerView), null, BindingMode.OneWayToSource);

        public static readonly BindableProperty ScanResultCommandProperty = BindableProperty.Create(
            nameof(ScanResultCommand), typeof(ICommand), typeof(ZXingScannerView), null);

        public event ScanResultDelegate OnScanResult;

        public MobileBarcodeScanningOptions Options
        {
            get => (MobileBarcodeScanningOptions)GetValue(OptionsProperty);
            set => SetValue(OptionsProperty, value);
        }

        public bool IsScanning
        {
            get => (bool)GetValue(IsScanningProperty);
            set => SetValue(IsScanningProperty, value);
        }

        public bool IsAnalyzing
        {
            get => (bool)GetValue(IsAnalyzingProperty);
            set => SetValue(IsAnalyzingProperty, value);
        }

        public bool IsTorchOn
        {
            get => (bool)GetValue(IsTorchOnProperty);
            set => SetValue(IsTorchOnProperty, value);
        }

        public Result Result
        {
            get => (Result)GetValue(ResultProperty);
            set => SetValue(ResultProperty, value);
        }

        public ICommand ScanResultCommand
        {
            get => (ICommand)GetValue(ScanResultCommandProperty);
            set => SetValue(ScanResultCommandProperty, value);
        }

        /// <summary>Points the camera at an image: decodes it and, while scanning and analyzing, raises
        /// OnScanResult. Returns the decoded result (null when there is no code).</summary>
        public Task<Result> ScanImage(string path) => Task.Run(async () =>
        {
            var options = Options ?? MobileBarcodeScanningOptions.Default;
            if (options.InitialDelayBeforeAnalyzingFrames > 0)
                await Task.Delay(options.InitialDelayBeforeAnalyzingFrames);
            var result = ScanSource.Decode(path, options);
            if (result != null && IsScanning && IsAnalyzing) RaiseScanResult(result);
            return result;
        });

        public void RaiseScanResult(Result result)
        {
            Result = result;
            OnScanResult?.Invoke(result);
            var command = ScanResultCommand;
            if (command != null && command.CanExecute(result)) command.Execute(result);
        }

        private void OnScanStateChanged()
        {
            if (IsScanning && IsAnalyzing && !string.IsNullOrEmpty(ScanSource.ImagePath))
                ScanImage(ScanSource.ImagePath);
        }
    }
}
