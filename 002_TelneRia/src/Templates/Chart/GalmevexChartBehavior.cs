/*
 * Converts raw chart touches into tap and swipe events on the attached GalmevexChart. Touch down
 * records the start point and raises a tap at once. Touch up measures the distance from that start
 * point, stops for short moves or zoomed axes, classifies the move by its angle and raises a
 * swipe. The start point is cleared at the end of every touch up, so each gesture is measured from
 * its own first touch down.
 */
using System;
using Syncfusion.SfChart.XForms;

namespace Telneria.Templates.Chart
{
    public class GalmevexChartBehavior : ChartBehavior
    {
        /// <summary>
        /// A move of exactly 10 counts as a swipe because the check uses strictly less than.
        /// </summary>
        private const float SwipeLength = 10f;
        /// <summary>
        /// Both are set together and cleared together, so either one having a value means a gesture
        /// is in progress.
        /// </summary>
        private float? _initialX, _initialY;

        public GalmevexChart GalmevexChart { get; set; }

        public GalmevexChartBehavior() : base()
        {
        }

        protected override void OnTouchDown(float x, float y)
        {
            base.OnTouchDown(x, y);

            // Only set it if there is no existing _initialPt coordinates
            if (!_initialX.HasValue && !_initialY.HasValue)
            {
                _initialX = x;
                _initialY = y;
            }

            GalmevexChart?.InvokeTapped(x, y);
        }

        protected override void OnTouchUp(float x, float y)
        {
            base.OnTouchUp(x, y);

            if (_initialX.HasValue && _initialY.HasValue)
            {
                // Check distance of touch down to touch up if
                // the distance is less than 10 then it is not a swipe
                float dx = x - _initialX.Value;
                float dy = y - _initialY.Value;
                // For dx = 3 and dy = 4 the distance is 5, which is below 10, so no swipe is
                // raised.
                double dist = Math.Sqrt(dx * dx + dy * dy);
                if (dist < SwipeLength)
                {
                    // not considered as a swipe, end
                    _initialX = null;
                    _initialY = null;
                    return;
                }

                // Check if it is zoomed, if it is zoomed, end
                if (GalmevexChart.PrimaryAxis.ZoomPosition != 0 || GalmevexChart.SecondaryAxis.ZoomPosition != 0)
                {
                    _initialX = null;
                    _initialY = null;
                    return;
                }

                // compute the angle
                var angle = Math.Atan(dy / dx);
                var direction = GalmevexChart.GalmevexSwipeDirection.IDK;
                // RIGHT
                if (Math.Abs(angle) <= Math.PI / 4)
                {
                    // The angle alone cannot tell left from right, so the sign of dx decides. For
                    // dx = -20 and dy = 5 the angle is about -0.245, and the move is LEFT.
                    if (dx > 0)
                    {
                        direction = GalmevexChart.GalmevexSwipeDirection.RIGHT;
                    }
                    else
                    {
                        direction = GalmevexChart.GalmevexSwipeDirection.LEFT;
                    }
                }
                else if (Math.Abs(angle) > Math.PI / 4 && Math.Abs(angle) <= Math.PI / 2)
                {
                    // For dx = 5 and dy = -30 the absolute angle is about 1.41, which is above a
                    // quarter pi, so the negative dy gives UP.
                    if (dy < 0)
                    {
                        direction = GalmevexChart.GalmevexSwipeDirection.UP;
                    }
                    else
                    {
                        direction = GalmevexChart.GalmevexSwipeDirection.DOWN;
                    }
                }



                // Swiped
                GalmevexChart.InvokeSwiped(direction);
            }

            //reset
            _initialX = null;
            _initialY = null;
        }
    }
}
