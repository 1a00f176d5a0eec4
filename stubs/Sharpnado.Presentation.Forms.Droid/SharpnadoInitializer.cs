// Stand-in for Sharpnado.Presentation.Forms.Droid (the Android assembly of Sharpnado.Presentation.Forms),
// which no registry here serves and which needs Android: Initialize only records its switches.
namespace Sharpnado.Presentation.Forms.Droid
{
    public static class SharpnadoInitializer
    {
        public static bool IsInitialized { get; private set; }
        public static bool LoggerEnabled { get; private set; }

        public static void Initialize(bool loggerEnabled = false, bool debugLogEnabled = false)
        {
            IsInitialized = true;
            LoggerEnabled = loggerEnabled;
        }
    }
}
