// Stand-in for SkiaSharp.Views.Forms (not served here): SKCanvasView raises PaintSurface with a
// real SkiaSharp raster surface (SKSurface.Create) the size of the view (its laid-out size, else
// its size request; nothing is painted while that is empty) when InvalidateSurface is called or
// its size changes. Snapshot keeps the last painted image. Nothing reaches a screen.
using System;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
        {
            Surface = surface;
            Info = info;
        }

        public SKSurface Surface { get; }
        public SKImageInfo Info { get; }
    }

    public class SKCanvasView : View
    {
        private readonly object _paintLock = new object();

        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        /// <summary>The size in pixels of the last surface painted.</summary>
        public SKSize CanvasSize { get; private set; }

        /// <summary>What the last PaintSurface left on the surface (null before the first paint).</summary>
        public SKImage Snapshot { get; private set; }

        public void InvalidateSurface()
        {
            var width = (int)Math.Ceiling(Width > 0 ? Width : WidthRequest);
            var height = (int)Math.Ceiling(Height > 0 ? Height : HeightRequest);
            if (width <= 0 || height <= 0) return;

            lock (_paintLock)
            {
                var info = new SKImageInfo(width, height, SKImageInfo.PlatformColorType, SKAlphaType.Premul);
                using (var surface = SKSurface.Create(info))
                {
                    CanvasSize = new SKSize(width, height);
                    OnPaintSurface(new SKPaintSurfaceEventArgs(surface, info));
                    surface.Canvas.Flush();
                    var previous = Snapshot;
                    Snapshot = surface.Snapshot();
                    previous?.Dispose();
                }
            }
        }

        protected virtual void OnPaintSurface(SKPaintSurfaceEventArgs e) => PaintSurface?.Invoke(this, e);

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            InvalidateSurface();
        }
    }

    public static class Extensions
    {
        public static SKColor ToSKColor(this Color color) =>
            new SKColor(ToByte(color.R), ToByte(color.G), ToByte(color.B), ToByte(color.A));

        private static byte ToByte(double component) => (byte)Math.Round(Math.Clamp(component, 0, 1) * 255);

        public static Color ToFormsColor(this SKColor color) =>
            Color.FromRgba(color.Red, color.Green, color.Blue, color.Alpha);
    }
}
