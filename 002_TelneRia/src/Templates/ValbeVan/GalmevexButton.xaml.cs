/*
 * A tappable button control whose bindable properties copy each new value onto Label (text, font
 * size, margin, text color) or Card (background color). Values reach the visuals only through the
 * propertyChanged callbacks, and Xamarin.Forms skips those callbacks when a value equals the
 * current one. So a property left at its default, or set to its default, never touches Label or
 * Card. Taps handled by StackLayout_OnTapped are raised again as OnTap, with this control as the
 * sender.
 */
using System;
using MR.Gestures;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;

namespace Telneria.Templates.ValbeVan
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GalmevexButton
    {
        /// <summary>
        /// The callback casts without a null check, so setting Text to null passes null on to
        /// Label.Text.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create(propertyName: "Text", returnType: typeof(string), declaringType: typeof(GalmevexButton), defaultValue: string.Empty, propertyChanged: (b, o, n) => (b as GalmevexButton).Label.Text = (string)n);

        /// <summary>
        /// FontSize is stored as an int, so a size such as 14.5 cannot be held. Label.FontSize
        /// receives the int widened to a double.
        /// </summary>
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(propertyName: "FontSize", returnType: typeof(int), declaringType: typeof(GalmevexButton), defaultValue: 12, propertyChanged: (b, o, n) => (b as GalmevexButton).Label.FontSize = (int)n);

        /// <summary>
        /// ButtonPadding is applied as the Label's Margin, so it spaces the text away from the
        /// edges of the surrounding layout.
        /// </summary>
        public static readonly BindableProperty ButtonPaddingProperty = BindableProperty.Create(propertyName: "ButtonPadding", returnType: typeof(Thickness), declaringType: typeof(GalmevexButton), defaultValue: new Thickness(0), propertyChanged: (b, o, n) => (b as GalmevexButton).Label.Margin = (Thickness)n);

        /// <summary>
        /// Evaluated once when the type is first used, so Application.Current must already hold a
        /// "DorreviaGrey" color resource or type initialization fails.
        /// </summary>
        public static readonly BindableProperty BgColorProperty = BindableProperty.Create(propertyName: "BgColor", returnType: typeof(Color), declaringType: typeof(GalmevexButton), defaultValue: (Color)Application.Current.Resources["DorreviaGrey"], propertyChanged: (b, o, n) => (b as GalmevexButton).Card.BackgroundColor = (Color)n);

        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(propertyName: "TextColor", returnType: typeof(Color), declaringType: typeof(GalmevexButton), defaultValue: Color.White, propertyChanged: (b, o, n) => (b as GalmevexButton).Label.TextColor = (Color)n);

        public GalmevexButton()
        {
            InitializeComponent();
        }

        public string Text
        {
            set => SetValue(TextProperty, value);
            get => (string)GetValue(TextProperty);
        }

        public int FontSize
        {
            set => SetValue(FontSizeProperty, value);
            get => (int)GetValue(FontSizeProperty);
        }


        public Color BgColor
        {
            set => SetValue(BgColorProperty, value);
            get => (Color)GetValue(BgColorProperty);
        }


        public Color TextColor
        {
            set => SetValue(TextColorProperty, value);
            get => (Color)GetValue(TextColorProperty);
        }

        public Thickness ButtonPadding
        {
            set => SetValue(ButtonPaddingProperty, value);
            get => (Thickness)GetValue(ButtonPaddingProperty);
        }

        /// <summary>
        /// Handlers receive the original TapEventArgs typed as EventArgs, so they can cast it back
        /// to read the tap details.
        /// </summary>
        public event EventHandler OnTap;

        /// <summary>
        /// The null-conditional invoke means a tap with no OnTap subscribers does nothing.
        /// </summary>
        private void StackLayout_OnTapped(object sender, TapEventArgs e)
        {
            OnTap?.Invoke(this, e);
        }
    }
}
