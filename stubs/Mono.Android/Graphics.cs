// Stand-in for Android.Graphics and Android.Graphics.Drawables of Mono.Android: there is no Android here.
// Bitmaps have a real ARGB pixel buffer; drawables draw nothing into it (their pixels are not here).
using System;

namespace Android.Graphics
{
    public struct Color
    {
        readonly int _argb;
        public Color(int argb) { _argb = argb; }
        public Color(byte r, byte g, byte b, byte a = 255) { _argb = (a << 24) | (r << 16) | (g << 8) | b; }
        public Color(int r, int g, int b, int a = 255) : this((byte)r, (byte)g, (byte)b, (byte)a) { }

        public byte A => (byte)(_argb >> 24);
        public byte R => (byte)(_argb >> 16);
        public byte G => (byte)(_argb >> 8);
        public byte B => (byte)_argb;
        public int ToArgb() => _argb;

        public static Color Argb(int a, int r, int g, int b) => new Color(r, g, b, a);
        public static implicit operator int(Color color) => color._argb;

        public static Color Transparent => new Color(0);
        public static Color Black => new Color(unchecked((int)0xFF000000));
        public static Color White => new Color(unchecked((int)0xFFFFFFFF));
        public static Color Red => new Color(unchecked((int)0xFFFF0000));
        public static Color Green => new Color(unchecked((int)0xFF00FF00));
        public static Color Blue => new Color(unchecked((int)0xFF0000FF));
        public static Color Gray => new Color(unchecked((int)0xFF888888));

        public override string ToString() => $"Color [A={A}, R={R}, G={G}, B={B}]";
    }

    public sealed class Bitmap : Java.Lang.Object
    {
        Bitmap(int width, int height, Config config) { Width = width; Height = height; BitmapConfig = config; Pixels = new int[width * height]; }

        public int Width { get; }
        public int Height { get; }
        public Config BitmapConfig { get; }
        /// <summary>ARGB pixels, row by row.</summary>
        public int[] Pixels { get; }

        public static Bitmap CreateBitmap(int width, int height, Config config)
        {
            if (width <= 0 || height <= 0) throw new Java.Lang.IllegalArgumentException("width and height must be > 0");
            return new Bitmap(width, height, config);
        }

        public sealed class Config : Java.Lang.Object
        {
            Config(string name) { Name = name; }
            public string Name { get; }
            public static Config Argb8888 { get; } = new Config("ARGB_8888");
            public static Config Rgb565 { get; } = new Config("RGB_565");
            public static Config Alpha8 { get; } = new Config("ALPHA_8");
            public override string ToString() => Name;
        }
    }

    public class Canvas : Java.Lang.Object
    {
        public Canvas() { }
        public Canvas(Bitmap bitmap) { Bitmap = bitmap; }
        public Bitmap Bitmap { get; }
        /// <summary>
        /// Every pixel is overwritten with the colour, so a translucent colour replaces what was
        /// there. Android's drawColor blends with source-over.
        /// </summary>
        public void DrawColor(Color color) { if (Bitmap != null) Array.Fill(Bitmap.Pixels, color.ToArgb()); }
    }

    public struct Rect
    {
        public Rect(int left, int top, int right, int bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public int Left, Top, Right, Bottom;
        public int Width() => Right - Left;
        public int Height() => Bottom - Top;
    }
}

namespace Android.Graphics.Drawables
{
    public abstract class Drawable : Java.Lang.Object
    {
        public Rect Bounds { get; private set; }
        public void SetBounds(int left, int top, int right, int bottom) => Bounds = new Rect(left, top, right, bottom);
        public virtual void Draw(Canvas canvas) { }
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable() { }
        public ColorDrawable(Color color) { Color = color; }
        public Color Color { get; set; }
        /// <summary>
        /// This fills the whole bitmap behind the canvas and ignores Bounds. Android's
        /// ColorDrawable paints only its bounds.
        /// </summary>
        public override void Draw(Canvas canvas) => canvas.DrawColor(Color);
    }

    public class GradientDrawable : Drawable
    {
        public int Color { get; private set; }
        public float CornerRadius { get; private set; }
        public void SetColor(int argb) => Color = argb;
        public void SetCornerRadius(float radius) => CornerRadius = radius;
        /// <summary>
        /// Width and colour are ignored here, while Android draws the stroke.
        /// </summary>
        public void SetStroke(int width, int color) { }
    }
}
