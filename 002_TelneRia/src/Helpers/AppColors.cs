/*
 * Shared colors, most read from the running application's resource dictionary. The fields are
 * static initializers, so the lookups run once, when the class is first used. Application.Current
 * and these resource keys must be ready by then, and later changes to the resources do not reach
 * these fields.
 */
namespace Telneria.Helpers
{
    public static class AppColors
    {
        public static Xamarin.Forms.Color DorreviaGray = (Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["DorreviaGrey"];
        public static  Xamarin.Forms.Color Accent = (Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["Accent"];
        public static Xamarin.Forms.Color Grey1 = (Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["Grey1"];
        public static Xamarin.Forms.Color Grey2 = (Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["Grey2"];
        public static Xamarin.Forms.Color Grey3 = (Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["Grey3"];
        public static Xamarin.Forms.Color Grey4 = (Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["Grey1"];
        public static Xamarin.Forms.Color Red1 = (Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["Red1"];
        public static Xamarin.Forms.Color Red2 = (Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["Red2"];
        public static Xamarin.Forms.Color Red3 = (Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["Red3"];
        public static Xamarin.Forms.Color Red4 = (Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["Red4"];
        public static Xamarin.Forms.Color Red5 = (Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["Red5"];
        public static Xamarin.Forms.Color Red6 = (Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["Red6"];

        /// <summary>
        /// These two are fixed framework colors, not resource lookups, so they do not depend on the
        /// application's resources.
        /// </summary>
        public static Xamarin.Forms.Color OpenAlarmColor = Xamarin.Forms.Color.Pink;
        public static Xamarin.Forms.Color ClosedAlarmColor = Xamarin.Forms.Color.LightGray;
    }
}
