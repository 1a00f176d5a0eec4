// Stand-in for the Syncfusion.Xamarin.SfPullToRefresh package (not served here): SfPullToRefresh, the
// layout that holds a pullable view. It keeps IsRefreshing and lays its content out over its whole
// area; the pull gesture's events (Pulling, Refreshing) are declared for the page's handlers. Nothing
// is drawn.
using System;
using System.ComponentModel;
using Xamarin.Forms;

namespace Syncfusion.SfPullToRefresh.XForms
{
    public enum TransitionType { SlideOnTop, Push }

    /// <summary>Arguments of Pulling: how far the pull has gone (0 to 1) and whether to cancel it.</summary>
    public class PullingEventArgs : CancelEventArgs
    {
        public double Progress { get; set; }
    }

    public class SfPullToRefresh : Layout<View>, IDisposable
    {
        public static readonly BindableProperty IsRefreshingProperty =
            BindableProperty.Create(nameof(IsRefreshing), typeof(bool), typeof(SfPullToRefresh), false, BindingMode.TwoWay);
        public static readonly BindableProperty PullableContentProperty =
            BindableProperty.Create(nameof(PullableContent), typeof(View), typeof(SfPullToRefresh), null,
                propertyChanged: (b, o, n) => ((SfPullToRefresh)b).OnPullableContentChanged((View)o, (View)n));
        public static readonly BindableProperty TransitionModeProperty =
            BindableProperty.Create(nameof(TransitionMode), typeof(TransitionType), typeof(SfPullToRefresh), TransitionType.SlideOnTop);
        public static readonly BindableProperty ProgressStrokeColorProperty =
            BindableProperty.Create(nameof(ProgressStrokeColor), typeof(Color), typeof(SfPullToRefresh), Color.Default);
        public static readonly BindableProperty RefreshContentHeightProperty =
            BindableProperty.Create(nameof(RefreshContentHeight), typeof(double), typeof(SfPullToRefresh), 48d);
        public static readonly BindableProperty RefreshContentWidthProperty =
            BindableProperty.Create(nameof(RefreshContentWidth), typeof(double), typeof(SfPullToRefresh), 48d);

        /// <summary>True while the refresh indicator is shown; the page sets it back to false when
        /// its reload is done.</summary>
        public bool IsRefreshing { get => (bool)GetValue(IsRefreshingProperty); set => SetValue(IsRefreshingProperty, value); }

        /// <summary>The view that is pulled; it becomes this layout's only child.</summary>
        public View PullableContent { get => (View)GetValue(PullableContentProperty); set => SetValue(PullableContentProperty, value); }

        public TransitionType TransitionMode { get => (TransitionType)GetValue(TransitionModeProperty); set => SetValue(TransitionModeProperty, value); }
        public Color ProgressStrokeColor { get => (Color)GetValue(ProgressStrokeColorProperty); set => SetValue(ProgressStrokeColorProperty, value); }
        public double RefreshContentHeight { get => (double)GetValue(RefreshContentHeightProperty); set => SetValue(RefreshContentHeightProperty, value); }
        public double RefreshContentWidth { get => (double)GetValue(RefreshContentWidthProperty); set => SetValue(RefreshContentWidthProperty, value); }

#pragma warning disable CS0067 // raised by the pull gesture, which no one makes off a phone
        /// <summary>Raised while the content is being pulled down.</summary>
        public event EventHandler<PullingEventArgs> Pulling;

        /// <summary>Raised when a pull is released far enough to refresh.</summary>
        public event EventHandler Refreshing;
#pragma warning restore CS0067

        public void Dispose()
        {
        }

        void OnPullableContentChanged(View oldContent, View newContent)
        {
            if (oldContent != null)
                Children.Remove(oldContent);
            if (newContent != null)
                Children.Add(newContent);
        }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            foreach (var child in Children)
                LayoutChildIntoBoundingRegion(child, new Rectangle(x, y, width, height));
        }
    }
}
