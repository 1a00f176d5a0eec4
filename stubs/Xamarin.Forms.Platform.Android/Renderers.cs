// Stand-in for the renderer base types of Xamarin.Forms.Platform.Android that the app derives from (that
// assembly needs the Android workload, which is not here). Nothing creates renderers on this headless
// screen; a renderer given an element with SetElement creates its native control and runs OnElementChanged.
using System;
using System.ComponentModel;
using Android.Content;
using AView = Android.Views.View;
using AViewGroup = Android.Views.ViewGroup;

namespace Xamarin.Forms.Platform.Android
{
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement) { OldElement = oldElement; NewElement = newElement; }
        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public abstract class VisualElementRenderer<TElement> : AViewGroup where TElement : VisualElement
    {
        protected VisualElementRenderer(Context context) : base(context) { }
        [Obsolete("This constructor is obsolete as of version 2.5. Please use VisualElementRenderer(Context) instead.")]
        protected VisualElementRenderer() : base(Forms.Context) { }

        public TElement Element { get; private set; }
        public event EventHandler<ElementChangedEventArgs<TElement>> ElementChanged;

        public void SetElement(TElement element)
        {
            var old = Element;
            if (old != null) old.PropertyChanged -= OnElementPropertyChanged;
            Element = element;
            if (element != null) element.PropertyChanged += OnElementPropertyChanged;
            OnElementChanged(new ElementChangedEventArgs<TElement>(old, element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) => ElementChanged?.Invoke(this, e);
        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) { }
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView>
        where TView : View where TNativeView : AView
    {
        protected ViewRenderer(Context context) : base(context) { }
        [Obsolete("This constructor is obsolete as of version 2.5. Please use ViewRenderer(Context) instead.")]
        protected ViewRenderer() { }

        public TNativeView Control { get; private set; }

        protected virtual TNativeView CreateNativeControl() => null;

        protected void SetNativeControl(TNativeView control)
        {
            if (Control != null) RemoveView(Control);
            Control = control;
            if (control != null) AddView(control);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<TView> e)
        {
            // This stub creates the native control once an element arrives; in Xamarin.Forms on
            // Android the subclass does that in its own OnElementChanged.
            if (e.NewElement != null && Control == null) SetNativeControl(CreateNativeControl());
            base.OnElementChanged(e);
        }
    }

    public class FormsEditText : global::Android.Widget.EditText
    {
        public FormsEditText(Context context) : base(context) { }
    }

    public class EntryRenderer : ViewRenderer<Entry, FormsEditText>
    {
        public EntryRenderer(Context context) : base(context) { }
        [Obsolete("This constructor is obsolete as of version 2.5. Please use EntryRenderer(Context) instead.")]
        public EntryRenderer() { }

        protected override FormsEditText CreateNativeControl() => new FormsEditText(Context);

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);
            // Only Text and Placeholder are copied, once; the real renderer also applies font,
            // colors and keyboard and follows later property changes.
            if (e.NewElement != null && Control != null)
            {
                Control.Text = e.NewElement.Text;
                Control.Hint = e.NewElement.Placeholder;
            }
        }
    }

    /// <summary>The FlyoutPage's drawer layout (Android: a DrawerLayout holding the toolbar and both pages).</summary>
    public class FlyoutPageRenderer : AViewGroup
    {
        public FlyoutPageRenderer(Context context) : base(context) { }
        public FlyoutPage Element { get; private set; }
        /// <summary>
        /// Only stores the page: no drawer, toolbar or child renderers are made, and OnLayout does
        /// nothing.
        /// </summary>
        public void SetElement(FlyoutPage element) => Element = element;
        protected override void OnLayout(bool changed, int l, int t, int r, int b) { }
    }

    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Color self)
        {
            if (self.IsDefault) return global::Android.Graphics.Color.Black;
            int C(double v) => (int)Math.Round(Math.Clamp(v, 0, 1) * 255);
            return new global::Android.Graphics.Color(C(self.R), C(self.G), C(self.B), C(self.A));
        }

        public static Color ToColor(this global::Android.Graphics.Color color)
            => Color.FromRgba(color.R, color.G, color.B, color.A);
    }
}

namespace Xamarin.Forms.Platform.Android.FastRenderers
{
    /// <summary>The Frame renderer (Android: a CardView).</summary>
    public class FrameRenderer : AViewGroup
    {
        [Obsolete("This constructor is obsolete as of version 2.5. Please use FrameRenderer(Context) instead.")]
        public FrameRenderer() : base(Forms.Context) { }
        public FrameRenderer(Context context) : base(context) { }

        public Frame Element { get; private set; }
        public event EventHandler<ElementChangedEventArgs<Frame>> ElementChanged;

        /// <summary>
        /// Stores the frame and raises ElementChanged; no card is drawn.
        /// </summary>
        public void SetElement(Frame element)
        {
            var old = Element;
            Element = element;
            OnElementChanged(new ElementChangedEventArgs<Frame>(old, element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<Frame> e) => ElementChanged?.Invoke(this, e);
    }
}
