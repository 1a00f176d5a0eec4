// Stand-in for Android.Views, Android.Widget and Android.Text of Mono.Android: there is no Android and no
// screen here, so a view is a plain object tree that keeps the properties the app sets; nothing is drawn.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        public View() { }
        public View(Context context) { Context = context; }

        public Context Context { get; protected set; }
        public int Id { get; set; } = -1;
        public ViewGroup Parent { get; internal set; }
        public Drawable Background { get; private set; }
        public int Left { get; private set; }
        public int Top { get; private set; }
        public int Right { get; private set; }
        public int Bottom { get; private set; }
        public int Width => Right - Left;
        public int Height => Bottom - Top;

        public void SetBackground(Drawable background) => Background = background;

        /// <summary>Sets the position and runs OnLayout, as Android's layout pass does.</summary>
        public void Layout(int l, int t, int r, int b)
        {
            var changed = l != Left || t != Top || r != Right || b != Bottom;
            Left = l; Top = t; Right = r; Bottom = b;
            // OnLayout runs on every call here, even with the same bounds; Android runs it only
            // when the bounds changed or a layout was requested.
            OnLayout(changed, l, t, r, b);
        }

        protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom) { }

        public T FindViewById<T>(int id) where T : View => FindView(id) as T;
        public View FindViewById(int id) => FindView(id);

        internal virtual View FindView(int id) => Id == id ? this : null;
    }

    public class ViewGroup : View
    {
        readonly List<View> _children = new List<View>();
        public ViewGroup() { }
        public ViewGroup(Context context) : base(context) { }

        public int ChildCount => _children.Count;
        public View GetChildAt(int index) => index >= 0 && index < _children.Count ? _children[index] : null;
        /// <summary>
        /// A child that already has a parent is added anyway and stays in the old parent's list
        /// too; Android throws IllegalStateException for such a child.
        /// </summary>
        public void AddView(View child) { _children.Add(child); child.Parent = this; }
        public void RemoveView(View child) { if (_children.Remove(child)) child.Parent = null; }
        public void RemoveAllViews() { foreach (var c in _children) c.Parent = null; _children.Clear(); }

        internal override View FindView(int id)
        {
            if (Id == id) return this;
            foreach (var child in _children)
            {
                var found = child.FindView(id);
                if (found != null) return found;
            }
            return null;
        }
    }

    [Flags]
    public enum WindowManagerFlags
    {
        KeepScreenOn = 0x80, Fullscreen = 0x400, LayoutNoLimits = 0x200, TranslucentStatus = 0x4000000,
        TranslucentNavigation = 0x8000000, DrawsSystemBarBackgrounds = unchecked((int)0x80000000),
    }

    public enum LayoutInDisplayCutoutMode { Default = 0, ShortEdges = 1, Never = 2, Always = 3 }

    public class WindowManagerLayoutParams : Java.Lang.Object
    {
        public WindowManagerFlags Flags { get; set; }
        public LayoutInDisplayCutoutMode LayoutInDisplayCutoutMode { get; set; }
    }

    public class Window : Java.Lang.Object
    {
        public WindowManagerLayoutParams Attributes { get; } = new WindowManagerLayoutParams();
        public void AddFlags(WindowManagerFlags flags) => Attributes.Flags |= flags;
        public void ClearFlags(WindowManagerFlags flags) => Attributes.Flags &= ~flags;
        public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask) => Attributes.Flags = (Attributes.Flags & ~mask) | (flags & mask);
    }
}

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        Null = 0, ClassText = 1, ClassNumber = 2, ClassPhone = 3, ClassDatetime = 4,
        NumberFlagSigned = 0x1000, NumberFlagDecimal = 0x2000,
        TextFlagCapSentences = 0x4000, TextFlagAutoCorrect = 0x8000, TextFlagNoSuggestions = 0x80000,
        TextVariationEmailAddress = 0x20, TextVariationPassword = 0x80, TextVariationVisiblePassword = 0x90,
    }
}

namespace Android.Widget
{
    using Android.Text;
    using Android.Views;

    public class TextView : View
    {
        public TextView() { }
        public TextView(Context context) : base(context) { }
        public string Text { get; set; }
        public string Hint { get; set; }
        /// <summary>
        /// Every TextView starts as ClassText here; on Android a non-editable TextView reports
        /// TYPE_NULL, and only editable ones such as EditText start as the text class.
        /// </summary>
        public InputTypes InputType { get; set; } = InputTypes.ClassText;
        public InputTypes RawInputType { get; private set; }
        public ColorStateList HintTextColors { get; private set; }
        public void SetRawInputType(InputTypes type) { RawInputType = type; InputType = type; }
        public void SetHintTextColor(ColorStateList colors) => HintTextColors = colors;
        public void SetHintTextColor(int color) => HintTextColors = ColorStateList.ValueOf(color);
    }

    public class EditText : TextView
    {
        public EditText() { }
        public EditText(Context context) : base(context) { }
    }

    public class ImageView : View
    {
        public ImageView() { }
        public ImageView(Context context) : base(context) { }
        public Drawable Drawable { get; private set; }
        public void SetImageDrawable(Drawable drawable) => Drawable = drawable;
    }

    public class ImageButton : ImageView
    {
        public ImageButton() { }
        public ImageButton(Context context) : base(context) { }
    }
}
