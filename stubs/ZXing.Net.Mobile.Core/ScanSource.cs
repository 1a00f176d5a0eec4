// Stand-in for ZXing.Net.Mobile's camera (not served here): what the camera "sees" is the image
// file at ScanSource.ImagePath ($ZXING_SCAN_IMAGE by default; none: the camera sees no code).
// Decode reads a file with SkiaSharp and decodes it with the served ZXing.Net reader.
using System;
using SkiaSharp;

namespace ZXing.Mobile
{
    public static class ScanSource
    {
        /// <summary>Test hook: the image the scanner's camera points at.</summary>
        public static string ImagePath { get; set; } = Environment.GetEnvironmentVariable("ZXING_SCAN_IMAGE");

        /// <summary>Decodes the barcode in an image file; null when the file is missing, is no image or
        /// holds no code the options allow.</summary>
        public static Result Decode(string path, MobileBarcodeScanningOptions options = null)
        {
            if (string.IsNullOrEmpty(path) || !System.IO.File.Exists(path)) return null;
            using (var decoded = SKBitmap.Decode(path))
            {
                if (decoded == null) return null;
                using (var bitmap = new SKBitmap(new SKImageInfo(decoded.Width, decoded.Height, SKColorType.Bgra8888, SKAlphaType.Unpremul)))
                {
                    using (var canvas = new SKCanvas(bitmap))
                    {
                        canvas.Clear(SKColors.White);
                        canvas.DrawBitmap(decoded, 0, 0);
                    }
                    var source = new RGBLuminanceSource(bitmap.Bytes, bitmap.Width, bitmap.Height,
                        RGBLuminanceSource.BitmapFormat.BGRA32);
                    return Reader(options ?? MobileBarcodeScanningOptions.Default).Decode(source);
                }
            }
        }

        private static BarcodeReaderGeneric Reader(MobileBarcodeScanningOptions options)
        {
            var reader = new BarcodeReaderGeneric { AutoRotate = options.AutoRotate ?? false };
            if (options.PossibleFormats != null && options.PossibleFormats.Count > 0)
                reader.Options.PossibleFormats = options.PossibleFormats;
            if (options.TryHarder.HasValue) reader.Options.TryHarder = options.TryHarder.Value;
            if (options.TryInverted.HasValue) reader.Options.TryInverted = options.TryInverted.Value;
            if (options.PureBarcode.HasValue) reader.Options.PureBarcode = options.PureBarcode.Value;
            if (!string.IsNullOrEmpty(options.CharacterSet)) reader.Options.CharacterSet = options.CharacterSet;
            return reader;
        }
    }
}
