// Stand-in for the Xamarin.AndroidX.AppCompat package (androidx.appcompat), which no registry here serves
// and which needs Android: the activity base, toolbar and drawer-arrow drawable that the app's code names.
using Android.Content;

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : Android.App.Activity { }
}

namespace AndroidX.AppCompat.Widget
{
    public class Toolbar : Android.Views.ViewGroup
    {
        public Toolbar(Context context) : base(context) { }
        public string Title { get; set; }
    }
}

namespace AndroidX.AppCompat.Graphics.Drawable
{
    /// <summary>The "hamburger" drawer toggle icon.</summary>
    public class DrawerArrowDrawable : global::Android.Graphics.Drawables.Drawable
    {
        public DrawerArrowDrawable(Context context) { }
        public float Progress { get; set; }
    }
}
