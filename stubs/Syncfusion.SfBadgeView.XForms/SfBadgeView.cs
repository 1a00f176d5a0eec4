// Stand-in for the Syncfusion.Xamarin.SfBadgeView package (not served here): SfBadgeView, a content view
// with a badge text on it. It keeps the badge text and settings; it draws nothing.
using Xamarin.Forms;

namespace Syncfusion.XForms.BadgeView
{
    public enum BadgeAnimation { Scale, None }

    public enum BadgeType { Dark, Error, Info, Light, None, Primary, Secondary, Success, Warning }

    public enum BadgeAlignment { Start, Center, End }

    /// <summary>Look of the badge.</summary>
    public class BadgeSetting : BindableObject
    {
        public static readonly BindableProperty FontSizeProperty =
            BindableProperty.Create(nameof(FontSize), typeof(double), typeof(BadgeSetting), 12d);
        public static readonly BindableProperty BadgeAnimationProperty =
            BindableProperty.Create(nameof(BadgeAnimation), typeof(BadgeAnimation), typeof(BadgeSetting), BadgeAnimation.Scale);
        public static readonly BindableProperty BadgeTypeProperty =
            BindableProperty.Create(nameof(BadgeType), typeof(BadgeType), typeof(BadgeSetting), BadgeType.Primary);
        public static readonly BindableProperty BadgeAlignmentProperty =
            BindableProperty.Create(nameof(BadgeAlignment), typeof(BadgeAlignment), typeof(BadgeSetting), BadgeAlignment.Center);

        [TypeConverter(typeof(FontSizeConverter))]
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public BadgeAnimation BadgeAnimation { get => (BadgeAnimation)GetValue(BadgeAnimationProperty); set => SetValue(BadgeAnimationProperty, value); }
        public BadgeType BadgeType { get => (BadgeType)GetValue(BadgeTypeProperty); set => SetValue(BadgeTypeProperty, value); }
        public BadgeAlignment BadgeAlignment { get => (BadgeAlignment)GetValue(BadgeAlignmentProperty); set => SetValue(BadgeAlignmentProperty, value); }
    }

    /// <summary>Content (the view the badge sits on) is ContentView's.</summary>
    public class SfBadgeView : ContentView
    {
        public static readonly BindableProperty BadgeTextProperty =
            BindableProperty.Create(nameof(BadgeText), typeof(string), typeof(SfBadgeView), string.Empty);
        public static readonly BindableProperty BadgeSettingsProperty =
            BindableProperty.Create(nameof(BadgeSettings), typeof(BadgeSetting), typeof(SfBadgeView), null,
                propertyChanged: (b, o, n) => { if (n is BindableObject s) SetInheritedBindingContext(s, ((SfBadgeView)b).BindingContext); });

        /// <summary>The badge's text; an empty text shows no badge.</summary>
        public string BadgeText { get => (string)GetValue(BadgeTextProperty); set => SetValue(BadgeTextProperty, value); }

        public BadgeSetting BadgeSettings { get => (BadgeSetting)GetValue(BadgeSettingsProperty); set => SetValue(BadgeSettingsProperty, value); }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (BadgeSettings != null)
                SetInheritedBindingContext(BadgeSettings, BindingContext);
        }
    }
}
