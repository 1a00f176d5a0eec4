// Stand-in for ZXing.Net.Mobile's MobileBarcodeScanner (platform assembly ZXingNetMobile, not
// served here): the Android start-up call.
namespace ZXing.Mobile
{
    public class MobileBarcodeScanner
    {
        public static bool IsInitialized { get; private set; }

        /// <summary>Android passes its Application. Typed object until the Mono.Android stand-in exists.</summary>
        public static void Initialize(object application)
        {
            IsInitialized = true;
        }
    }
}
