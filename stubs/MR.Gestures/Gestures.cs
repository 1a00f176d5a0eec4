// Stand-in for MR.Gestures (not served here): gesture-enabled Forms views with the events the app
// handles. No touch reaches them here, so they raise nothing by themselves; RaiseTapped and
// RaiseLongPressing raise the events as a touch would (for the host and tests).
using System;

namespace MR.Gestures
{
    public class TapEventArgs : EventArgs
    {
        public int NumberOfTaps { get; set; } = 1;
    }

    public class LongPressEventArgs : TapEventArgs
    {
        public long Duration { get; set; }
    }

    public class Frame : Xamarin.Forms.Frame
    {
        public event EventHandler<TapEventArgs> Tapped;
        public event EventHandler<LongPressEventArgs> LongPressing;

        public void RaiseTapped(TapEventArgs e = null) => Tapped?.Invoke(this, e ?? new TapEventArgs());

        public void RaiseLongPressing(LongPressEventArgs e = null) =>
            LongPressing?.Invoke(this, e ?? new LongPressEventArgs());
    }

    public class StackLayout : Xamarin.Forms.StackLayout
    {
        public event EventHandler<TapEventArgs> Tapped;

        public void RaiseTapped(TapEventArgs e = null) => Tapped?.Invoke(this, e ?? new TapEventArgs());
    }

    public class Image : Xamarin.Forms.Image
    {
        public event EventHandler<TapEventArgs> Tapped;

        public void RaiseTapped(TapEventArgs e = null) => Tapped?.Invoke(this, e ?? new TapEventArgs());
    }
}
