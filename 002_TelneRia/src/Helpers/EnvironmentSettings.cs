/*
 * A plain data holder that Newtonsoft.Json fills from the embedded environment JSON, with each
 * property taking the value of its matching key.
 */
namespace Telneria.Helpers
{
    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public class EnvironmentSettings
    {
        public string URI_BASE { get; set; }
        public string GOOGLE_KEY { get; set; }
        public string GOOGLE_MAPS_KEY_IOS { get; set; }
        public string SYNCFUSION_KEY { get; set; }
        public string APPCENTER_SECRET_IOS { get; set; }
        public string APPCENTER_SECRET_ANDROID { get; set; }
    }
}
