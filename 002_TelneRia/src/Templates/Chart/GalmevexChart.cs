/*
 * Extends the SfChart control with two events, Tapped carrying an x and y coordinate pair and
 * Swiped carrying a direction. Internal invoke methods let a behavior in the same assembly raise
 * them, and raising either with no subscribers does nothing.
 */
using System;
using Telneria.DataStructures;
using Syncfusion.SfChart.XForms;

namespace Telneria.Templates.Chart
{
    /// <summary>
    /// Custom implementation of Syncfusion's SfChart control
    /// that raises tap and swipe events
    /// </summary>
    public class GalmevexChart : SfChart
    {
        public enum GalmevexSwipeDirection
        {
            UP, DOWN, LEFT, RIGHT, IDK
        }

        public event EventHandler<Pair<float, float>> Tapped;

        public event EventHandler<GalmevexSwipeDirection> Swiped;

        internal void InvokeTapped(float x, float y)
        {
            Tapped?.Invoke(this, new Pair<float, float>(x, y));
        }

        internal void InvokeSwiped(GalmevexSwipeDirection direction)
        {
            Swiped?.Invoke(this, direction);
        }

        public GalmevexChart()
        {

        }
    }
}
