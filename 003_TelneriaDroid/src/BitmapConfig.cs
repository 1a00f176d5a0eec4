/*
 * Converts map marker descriptors into native Google Maps bitmap descriptors by matching each
 * known Id to a drawable resource and rasterizing it at a fixed size given in dp. ToNative chooses
 * the drawable and its dimensions and converts them to pixels through DpToPx.
 * GetScaledBitmapDescriptor then draws the drawable onto a new ARGB bitmap of exactly that size.
 */
using Android.App;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Gms.Maps.Model;
using Telneria.Annotations;
using Xamarin.Forms.GoogleMaps.Android.Factories;
using BitmapDescriptor = Xamarin.Forms.GoogleMaps.BitmapDescriptor;
using Android.Gms.Maps;

namespace Telneria.Droid
{
    public sealed class BitmapConfig : IBitmapDescriptorFactory
    {
        private const float LocationWithAlarmsLocationPinWidthPx = 19;
        private const float LocationWithAlarmsLocationPinHeightPx = 32;
        private const float LocationWithAlarmsCircleAlarmSizePx = 30;

        public global::Android.Gms.Maps.Model.BitmapDescriptor ToNative(BitmapDescriptor descriptor)
        {
            // Three Ids are recognized. Both pins use 19 by 32 dp and the alarm circle is a 30 dp
            // square; any other Id yields null.
            return descriptor.Id switch
            {
                "ic_pin_blue" => GetScaledBitmapDescriptor(
                    Application.Context.Resources?.GetDrawable(Resource.Drawable.ic_pin_blue), // Icon
                    (int)DpToPx(LocationWithAlarmsLocationPinWidthPx), // Size (19dp)
                    (int)DpToPx(LocationWithAlarmsLocationPinHeightPx) // Size (32dp)
                ),
                "ic_pin_gray" => GetScaledBitmapDescriptor(
                    Application.Context.Resources?.GetDrawable(Resource.Drawable.ic_pin_gray), // Icon
                    (int)DpToPx(LocationWithAlarmsLocationPinWidthPx), // Size (19dp)
                    (int)DpToPx(LocationWithAlarmsLocationPinHeightPx) // Size (32dp)
                ),
                "ic_widget_alarm_red" => GetScaledBitmapDescriptor(
                    Application.Context.Resources?.GetDrawable(Resource.Drawable.ic_widget_alarm_red), // Icon
                    (int)DpToPx(LocationWithAlarmsCircleAlarmSizePx), // Size (30dp)
                    (int)DpToPx(LocationWithAlarmsCircleAlarmSizePx) // Size (30dp)
                ),
                _ => null
            };
        }

        private global::Android.Gms.Maps.Model.BitmapDescriptor GetScaledBitmapDescriptor([NotNull] Drawable drawable, int widthPx, int heightPx)
        {
            // Setting the bounds before Draw makes the drawable fill the whole bitmap at the
            // requested size instead of its intrinsic size.
            drawable.SetBounds(0, 0, widthPx, heightPx);
            var bitmap = Bitmap.CreateBitmap(widthPx, heightPx, Bitmap.Config.Argb8888);
            var canvas = new Canvas(bitmap);
            drawable.Draw(canvas);
            return BitmapDescriptorFactory.FromBitmap(bitmap);
        }

        // dp -> px
        private static float DpToPx(float dp)
        {
            var displayMetrics = Application.Context.Resources?.DisplayMetrics;
            // Scales by screen density, so 19 dp at density 2.0 gives 38 px. When resources or
            // metrics are missing, the dp value is returned unchanged.
            return displayMetrics?.Density * dp ?? dp;
        }
    }
}
