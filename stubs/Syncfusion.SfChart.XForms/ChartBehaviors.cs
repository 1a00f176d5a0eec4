// Stand-in for the Syncfusion.Xamarin.SfChart package (not served here): the chart's touch behaviors.
// A behavior knows the chart it is added to and gets the chart's touches through its OnTouch methods
// (no touches come off a phone); zoom-and-pan's Reset puts both axes back to the full range.
using Xamarin.Forms;

namespace Syncfusion.SfChart.XForms
{
    public abstract class ChartBehavior : BindableObject
    {
        /// <summary>The chart this behavior is in.</summary>
        internal SfChart Chart { get; set; }

        /// <summary>A finger touches the chart at (x, y).</summary>
        protected virtual void OnTouchDown(float x, float y)
        {
        }

        /// <summary>The finger leaves the chart at (x, y).</summary>
        protected virtual void OnTouchUp(float x, float y)
        {
        }
    }

    public class ChartTrackballBehavior : ChartBehavior
    {
        public static readonly BindableProperty ShowLabelProperty = Bp.Create<ChartTrackballBehavior, bool>(nameof(ShowLabel), true);
        public static readonly BindableProperty ShowLineProperty = Bp.Create<ChartTrackballBehavior, bool>(nameof(ShowLine), true);
        public static readonly BindableProperty LineStyleProperty = Bp.Create<ChartTrackballBehavior, ChartLineStyle>(nameof(LineStyle), null);

        public bool ShowLabel { get => (bool)GetValue(ShowLabelProperty); set => SetValue(ShowLabelProperty, value); }
        public bool ShowLine { get => (bool)GetValue(ShowLineProperty); set => SetValue(ShowLineProperty, value); }
        public ChartLineStyle LineStyle { get => (ChartLineStyle)GetValue(LineStyleProperty); set => SetValue(LineStyleProperty, value); }
    }

    public class ChartZoomPanBehavior : ChartBehavior
    {
        public static readonly BindableProperty EnableDoubleTapProperty = Bp.Create<ChartZoomPanBehavior, bool>(nameof(EnableDoubleTap), true);
        public static readonly BindableProperty EnablePanningProperty = Bp.Create<ChartZoomPanBehavior, bool>(nameof(EnablePanning), true);
        public static readonly BindableProperty EnableZoomingProperty = Bp.Create<ChartZoomPanBehavior, bool>(nameof(EnableZooming), true);

        public bool EnableDoubleTap { get => (bool)GetValue(EnableDoubleTapProperty); set => SetValue(EnableDoubleTapProperty, value); }
        public bool EnablePanning { get => (bool)GetValue(EnablePanningProperty); set => SetValue(EnablePanningProperty, value); }
        public bool EnableZooming { get => (bool)GetValue(EnableZoomingProperty); set => SetValue(EnableZoomingProperty, value); }

        /// <summary>Zooms the chart's axes back out: each shows its whole range again.</summary>
        public void Reset()
        {
            if (Chart == null)
                return;
            foreach (var axis in new ChartAxis[] { Chart.PrimaryAxis, Chart.SecondaryAxis })
            {
                if (axis == null)
                    continue;
                axis.ZoomFactor = 1;
                axis.ZoomPosition = 0;
            }
        }
    }
}
