/*
 * Binds a live alarms view to its view model and pulses the outer compressor-status circle between
 * light gray and the inner circle's color. A 50 ms device timer drives the pulse until Destroy
 * cancels the token source that SetAnimation creates.
 */
using System;
using Telneria.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading;
using Telneria.Templates;
using Telneria.ViewModels;

namespace Telneria.Pages.Equipment.Widget {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AlarmsLiveWidget : ContentView, IDestroyableEntity {
        CancellationTokenSource DataUpdateTimerCancellation;
        public AlarmsLiveWidget(LiveDiagnosticViewModel viewModel) {
            InitializeComponent();
            BindingContext = viewModel;
            (viewModel as AlarmsLiveViewModel).PageBuilder = this;
            SetAnimation();

        }
        public void Destroy() {
            // Returning early on a second call avoids calling Cancel on an already disposed
            // source, which would throw.
            if (DataUpdateTimerCancellation.IsCancellationRequested)
                return;
            DataUpdateTimerCancellation.Cancel();
            DataUpdateTimerCancellation.Dispose();
            Dispose();
        }
        public void Dispose() { }
        void SetAnimation() {
            double counterAnimationFrame = 0;
            bool isToAppare = true;
            DataUpdateTimerCancellation = new CancellationTokenSource();

            Device.StartTimer(TimeSpan.FromSeconds(.05), () => {
                double frameCount = 40;
                double completeFramePlayed = counterAnimationFrame % frameCount;
                // Each channel is a weighted blend: at frame 10 the result is 30/40 light gray
                // plus 10/40 of the inner circle's color.
                var red = (Color.LightGray.R * (frameCount - completeFramePlayed) + CircleCurrentCompressorStatus.BackgroundColor.R * completeFramePlayed) / frameCount;
                var green = (Color.LightGray.G * (frameCount - completeFramePlayed) + CircleCurrentCompressorStatus.BackgroundColor.G * completeFramePlayed) / frameCount;
                var blue = (Color.LightGray.B * (frameCount - completeFramePlayed) + CircleCurrentCompressorStatus.BackgroundColor.B * completeFramePlayed) / frameCount;
                ExternalCircleCurrentCompressorStatus.BackgroundColor = Color.FromRgb(red, green, blue);
                counterAnimationFrame = isToAppare ? counterAnimationFrame + 1 : counterAnimationFrame - 1;

                // The counter rises to 39, then falls to 1 and rises again, giving a 38-tick (1.9
                // s) fade each way.
                if (frameCount - 1 == counterAnimationFrame)
                    isToAppare = false;
                if (1 == counterAnimationFrame)
                    isToAppare = true;
                // Returning false stops the device timer; the tick that sees the cancellation
                // still updates the color once.
                if (DataUpdateTimerCancellation.IsCancellationRequested)
                    return false;
                return true;
            });
        }
    }
}
