/*
 * Pulses the outer status circle's background between light gray and the inner circle's current
 * color on a repeating timer, and stops that timer through a shared cancellation source. The
 * constructor starts the pulse, and Destroy cancels it.
 */
using System;
using System.Threading;
using Telneria.Interfaces;
using Telneria.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Pages.Equipment.Widget
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RealTimeStatusWidget : ContentView,IDestroyableEntity, IDisposable
    {
        private CancellationTokenSource DataUpdateTimerCancellation;

        /// <summary>
        /// The view model must actually be a StatusRealTimeViewModel, because it is cast with `as`
        /// and dereferenced to register this widget as its PageBuilder.
        /// </summary>
        public RealTimeStatusWidget(LiveDiagnosticViewModel viewModel)
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            { Console.WriteLine(ex); throw; }
            BindingContext = viewModel;
            (viewModel as StatusRealTimeViewModel).PageBuilder = this;
            SetAnimation();
        }

        public void Destroy()
        {
            // A source that is already cancelled means Destroy has run before, so a repeat call
            // returns here instead of cancelling and disposing again.
            if (DataUpdateTimerCancellation.IsCancellationRequested)
            {
                return;
            }

            DataUpdateTimerCancellation.Cancel();
            DataUpdateTimerCancellation.Dispose();
            Dispose();
        }

        public void Dispose()
        {
        }

        private void SetAnimation()
        {
            double counterAnimationFrame = 0;
            bool isToAppare=true;
            DataUpdateTimerCancellation = new CancellationTokenSource();
            // Fires every 50 ms on the UI thread; returning true keeps the timer running.
            Device.StartTimer(TimeSpan.FromSeconds(0.05), () =>
            {
                double counterAnimationFrameCounter = 40;
                // The frame always stays within 0 to 39, so n equals the frame.
                var n = counterAnimationFrame % counterAnimationFrameCounter;
                // The color is a linear blend; at n = 10, each channel is 30/40 light gray plus
                // 10/40 of the inner circle's color.
                var r = (Color.LightGray.R * (counterAnimationFrameCounter - n) + CircleCurrentCompressorStatus.BackgroundColor.R * n) / counterAnimationFrameCounter;
                var g = (Color.LightGray.G * (counterAnimationFrameCounter - n) + CircleCurrentCompressorStatus.BackgroundColor.G * n) / counterAnimationFrameCounter;
                var b = (Color.LightGray.B * (counterAnimationFrameCounter - n) + CircleCurrentCompressorStatus.BackgroundColor.B * n) / counterAnimationFrameCounter;
                ExternalCircleCurrentCompressorStatus.BackgroundColor = Color.FromRgb(r, g, b);

                // The frame counts up from 0 to 39, then down to 1, then up again, giving a
                // ping-pong pulse.
                counterAnimationFrame = isToAppare ? counterAnimationFrame + 1 : counterAnimationFrame -1;
                if ((counterAnimationFrameCounter-1) == counterAnimationFrame)
                {
                    isToAppare = false;
                }
                if (1 == counterAnimationFrame)
                {
                    isToAppare = true;
                }
                // This is checked after the color is set, so the tick that sees the cancellation
                // still draws one last frame.
                if (DataUpdateTimerCancellation.IsCancellationRequested)
                {
                    return false;
                }
                return true;
            });
        }
    }
}
