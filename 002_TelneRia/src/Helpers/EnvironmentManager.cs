/*
 * Lazily loads environment settings from a JSON resource embedded in the assembly that defines
 * EnvironmentSettings. The first read of EnvSettings deserializes the resource, and later reads
 * return the cached instance.
 */
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Telneria.Helpers
{
    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public class EnvironmentManager
    {
        private static EnvironmentSettings envSettings;

        public static EnvironmentSettings EnvSettings
        {
            get
            {
                // Null means the settings are not loaded yet, so the resource is read once and
                // then reused.
                if (envSettings == null)
                {
                    InitializeEnvSettings();
                }

                return envSettings;
            }
        }

        private static void InitializeEnvSettings()
        {
            var assembly = typeof(EnvironmentSettings).GetTypeInfo()
                .Assembly;
            var stream = assembly.GetManifestResourceStream("Telneria.env.json");
            using (var reader = new StreamReader(stream))
            {
                envSettings = JsonConvert.DeserializeObject<EnvironmentSettings>(reader.ReadToEnd());
            }
        }
    }
}
