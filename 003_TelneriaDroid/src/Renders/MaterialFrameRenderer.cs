/*
 * Registers an empty subclass of the fast-renderer FrameRenderer as the renderer for every
 * Xamarin.Forms Frame.
 */
using Android.Content;
using Xamarin.Forms.Platform.Android.FastRenderers;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.Frame), typeof(Telneria.Droid.Renders.MaterialFrameRenderer))]

namespace Telneria.Droid.Renders
{
    public class MaterialFrameRenderer : FrameRenderer
    {
    }
}
