/*
 * Wraps an icon image in a frame with rounded corners and a shadow, and turns a tap on the frame
 * into the OnTap event. The icon's source and size, and the frame's colour, are bound to this
 * view's own bindable properties. Setting those properties at any time updates the inner views.
 */
using System;
using Xamarin.Forms;

namespace Telneria.Templates.ValbeVan
{
    /// <summary>
    /// A round button showing an icon; a tap raises OnTap.
    /// </summary>
    public class GalmevexFloatingActionButton : ContentView
    {
        public static readonly BindableProperty BgColorProperty =
            BindableProperty.Create(nameof(BgColor), typeof(Color), typeof(GalmevexFloatingActionButton), Color.Default);

        public static readonly BindableProperty IconProperty =
            BindableProperty.Create(nameof(Icon), typeof(ImageSource), typeof(GalmevexFloatingActionButton));

        /// <summary>
        /// -1 is the Xamarin.Forms value for no size request, so the image sizes itself until
        /// IconWidth or IconHeight is set.
        /// </summary>
        public static readonly BindableProperty IconWidthProperty =
            BindableProperty.Create(nameof(IconWidth), typeof(double), typeof(GalmevexFloatingActionButton), -1d);

        public static readonly BindableProperty IconHeightProperty =
            BindableProperty.Create(nameof(IconHeight), typeof(double), typeof(GalmevexFloatingActionButton), -1d);

        public event EventHandler OnTap;

        public GalmevexFloatingActionButton()
        {
            var icon = new Image { Aspect = Aspect.AspectFit };
            // Every binding uses source: this, so it works whatever BindingContext the button
            // inherits.
            icon.SetBinding(Image.SourceProperty, new Binding(nameof(Icon), source: this));
            icon.SetBinding(WidthRequestProperty, new Binding(nameof(IconWidth), source: this));
            icon.SetBinding(HeightRequestProperty, new Binding(nameof(IconHeight), source: this));

            // Padding 0 lets the icon fill the frame. CornerRadius 28 gives a circle only when the
            // frame is 56 units across.
            var frame = new Frame { Padding = 0, CornerRadius = 28, HasShadow = true, Content = icon };
            // The colour goes on the frame, not on this ContentView, so it follows the rounded
            // corners.
            frame.SetBinding(BackgroundColorProperty, new Binding(nameof(BgColor), source: this));

            var tap = new TapGestureRecognizer();
            // The event is raised with this button as sender rather than the frame, and nothing
            // happens when no handler is attached.
            tap.Tapped += (sender, args) => OnTap?.Invoke(this, args);
            frame.GestureRecognizers.Add(tap);
            Content = frame;
        }

        public Color BgColor
        {
            get => (Color)GetValue(BgColorProperty);
            set => SetValue(BgColorProperty, value);
        }

        public ImageSource Icon
        {
            get => (ImageSource)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        public double IconWidth
        {
            get => (double)GetValue(IconWidthProperty);
            set => SetValue(IconWidthProperty, value);
        }

        public double IconHeight
        {
            get => (double)GetValue(IconHeightProperty);
            set => SetValue(IconHeightProperty, value);
        }
    }
}
