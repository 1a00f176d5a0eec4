// Stand-in for Sharpnado.Presentation.Forms (not served here): the TapCommandEffect attached
// properties. No touch reaches a view here; a tap is GetTap(view).Execute(GetTapParameter(view)).
using System.Windows.Input;
using Xamarin.Forms;

namespace Sharpnado.Presentation.Forms.Effects
{
    /// <summary>
    /// Tap and TapParameter are only stored on the view here; setting Tap adds nothing to its
    /// Effects, unlike Sharpnado, which attaches its tap effect.
    /// </summary>
    public static class TapCommandEffect
    {
        public static readonly BindableProperty TapProperty = BindableProperty.CreateAttached(
            "Tap", typeof(ICommand), typeof(TapCommandEffect), null);

        public static readonly BindableProperty TapParameterProperty = BindableProperty.CreateAttached(
            "TapParameter", typeof(object), typeof(TapCommandEffect), null);

        public static ICommand GetTap(BindableObject view) => (ICommand)view.GetValue(TapProperty);

        public static void SetTap(BindableObject view, ICommand value) => view.SetValue(TapProperty, value);

        public static object GetTapParameter(BindableObject view) => view.GetValue(TapParameterProperty);

        public static void SetTapParameter(BindableObject view, object value) => view.SetValue(TapParameterProperty, value);
    }
}
