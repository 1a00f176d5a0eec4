/*
 * Registers a renderer that takes over every Xamarin.Forms Entry on Android. It gives the native
 * control a transparent background, white hint text and a visible-password raw input type.
 */
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Graphics;
using Android.Views;
using Xamarin.Forms;
using Android.Widget;
using Xamarin.Forms.Platform.Android;
using CustomRenderer.Android;

[assembly: ExportRenderer(typeof(Entry), typeof(CustomEntryRenderer))]

namespace CustomRenderer.Android
{
    public class CustomEntryRenderer : EntryRenderer
    {
        public CustomEntryRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            if (Control != null)
            {
                // A transparent GradientDrawable replaces the platform's default background
                // drawable for the field.
                GradientDrawable gd = new GradientDrawable();
                gd.SetColor(Xamarin.Forms.Color.Transparent.ToAndroid());
                Control.SetBackground(gd);

                // SetRawInputType changes the keyboard type without resetting how the control
                // displays its text.
                Control.SetRawInputType(global::Android.Text.InputTypes.TextVariationVisiblePassword);
                Control.SetHintTextColor(ColorStateList.ValueOf(global::Android.Graphics.Color.White));
            }
        }
    }
}
