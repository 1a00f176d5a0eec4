// Stand-in for the Syncfusion.Xamarin.SfBackdrop package (not served here): SfBackdropPage, a page of
// two layers, a back layer and a front layer over it. The page holds both layers as its content and
// keeps whether the back layer is revealed; it draws nothing.
using Xamarin.Forms;

namespace Syncfusion.XForms.Backdrop
{
    /// <summary>A layer of the page; its Content is ContentView's.</summary>
    public class BackdropBaseView : ContentView { }

    public class BackdropBackLayer : BackdropBaseView { }

    public class BackdropFrontLayer : BackdropBaseView
    {
        public static readonly BindableProperty RevealedHeightProperty =
            BindableProperty.Create(nameof(RevealedHeight), typeof(double), typeof(BackdropFrontLayer), 50d);

        /// <summary>Height of the front layer left in view while the back layer is revealed.</summary>
        public double RevealedHeight { get => (double)GetValue(RevealedHeightProperty); set => SetValue(RevealedHeightProperty, value); }
    }

    public class SfBackdropPage : ContentPage
    {
        public static readonly BindableProperty BackLayerProperty =
            BindableProperty.Create(nameof(BackLayer), typeof(BackdropBackLayer), typeof(SfBackdropPage), null,
                propertyChanged: (b, o, n) => ((SfBackdropPage)b).PlaceLayers());
        public static readonly BindableProperty FrontLayerProperty =
            BindableProperty.Create(nameof(FrontLayer), typeof(BackdropFrontLayer), typeof(SfBackdropPage), null,
                propertyChanged: (b, o, n) => ((SfBackdropPage)b).PlaceLayers());
        public static readonly BindableProperty IsBackLayerRevealedProperty =
            BindableProperty.Create(nameof(IsBackLayerRevealed), typeof(bool), typeof(SfBackdropPage), false, BindingMode.TwoWay);

        readonly Grid _layers = new Grid();

        public SfBackdropPage()
        {
            Content = _layers;
        }

        public BackdropBackLayer BackLayer { get => (BackdropBackLayer)GetValue(BackLayerProperty); set => SetValue(BackLayerProperty, value); }
        public BackdropFrontLayer FrontLayer { get => (BackdropFrontLayer)GetValue(FrontLayerProperty); set => SetValue(FrontLayerProperty, value); }

        /// <summary>True while the front layer is moved down to show the back layer.</summary>
        public bool IsBackLayerRevealed { get => (bool)GetValue(IsBackLayerRevealedProperty); set => SetValue(IsBackLayerRevealedProperty, value); }

        void PlaceLayers()
        {
            // Both layers are children of the page's content, the front one over the back one.
            _layers.Children.Clear();
            if (BackLayer != null)
                _layers.Children.Add(BackLayer);
            if (FrontLayer != null)
                _layers.Children.Add(FrontLayer);
        }
    }
}
