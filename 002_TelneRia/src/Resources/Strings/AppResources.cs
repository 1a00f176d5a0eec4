using System.Globalization;
using System.Resources;

namespace Telneria.Resources.Strings
{
    /// <summary>
    /// The app's translations (AppResources.resx, English), looked up by key in the current
    /// Culture.
    /// </summary>
    public class AppResources
    {
        public static ResourceManager ResourceManager { get; } =
            new ResourceManager("Telneria.Resources.Strings.AppResources", typeof(AppResources).Assembly);

        /// <summary>Null looks up in the thread's UI culture.</summary>
        public static CultureInfo Culture { get; set; }
    }
}
