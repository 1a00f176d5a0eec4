// Stand-in for ZXing.Net.Mobile (not served here): the options a scan is made with; those that
// steer decoding are handed to the served ZXing.Net reader.
using System.Collections.Generic;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public List<BarcodeFormat> PossibleFormats { get; set; } = new List<BarcodeFormat>();
        public bool? TryHarder { get; set; }
        public bool? TryInverted { get; set; }
        public bool? PureBarcode { get; set; }
        public bool? AutoRotate { get; set; }
        public string CharacterSet { get; set; }
        public int DelayBetweenAnalyzingFrames { get; set; } = 150;
        public int InitialDelayBeforeAnalyzingFrames { get; set; } = 300;
        public bool UseFrontCameraIfAvailable { get; set; }

        public static MobileBarcodeScanningOptions Default => new MobileBarcodeScanningOptions();
    }
}
