/*
 * Replaces the Android renderer of every Xamarin.Forms FlyoutPage so that the drawer button can
 * show an alert icon. After each layout pass it searches the children of the action-bar toolbar
 * for the image button holding a DrawerArrowDrawable. It then sets that button's image according
 * to AppAlertEngine's HasAlerts flag, so the icon is only updated when a layout pass runs.
 */
using AndroidX.AppCompat.Graphics.Drawable;
using AndroidX.AppCompat.Widget;
using Android.Content;
using Android.Views;
using Android.Widget;
using Telneria.Droid.Renders;
using Xamarin.Forms.Platform.Android;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.FlyoutPage), typeof(CustomFlyoutRenderer))]
namespace Telneria.Droid.Renders
{
    public class CustomFlyoutRenderer : FlyoutPageRenderer
    {
        public CustomFlyoutRenderer(Context context) : base(context)
        {
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            // The base layout runs first so the toolbar and its children are laid out before they
            // are searched.
            base.OnLayout(changed, l, t, r, b);

            Toolbar tb = FindViewById<Toolbar>(Resource.Id.action_bar);

            if (tb != null)
            {
                for (int i = 0; i < tb.ChildCount; i++)
                {
                    ImageButton ib = tb.GetChildAt(i) as ImageButton;

                    // Context is checked because GetDrawable is called on it.
                    if (ib?.Drawable is DrawerArrowDrawable && Context != null)
                    {
                        ib.SetImageDrawable(AppAlertEngine.Get().HasAlerts
                            ? Context.GetDrawable(Resource.Drawable.baseline_drawer_notifications_24px)
                            : Context.GetDrawable(Resource.Drawable.baseline_drawer_base_24px));
                    }
                }
            }
        }
    }
}
