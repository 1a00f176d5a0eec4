/*
 * Shows a door-status widget whose outer ring pulses between light gray and the inner circle's
 * colour. The constructor loads the XAML, binds the view model, registers itself as the view
 * model's PageBuilder and starts the animation timer. Destroy must run after SetAnimation, because
 * it uses the token source that SetAnimation creates.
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
    public partial class DoorStatusRealTimeWidget : ContentView, IDestroyableEntity, IDisposable
    {
        /// <summary>
        /// Set only in SetAnimation; the timer polls it on every tick to know when to stop.
        /// </summary>
        private CancellationTokenSource DataUpdateTimerCancellation;

        public DoorStatusRealTimeWidget(LiveDiagnosticViewModel viewModel)
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw;
            }
            BindingContext = viewModel;

            ((DoorStatusRealTimeViewModel)viewModel).PageBuilder = this;
            SetAnimation();
        }

        public void Destroy()
        {
            // Makes a second call return early instead of cancelling and disposing again.
            if (DataUpdateTimerCancellation.IsCancellationRequested)
                return;
            DataUpdateTimerCancellation.Cancel();
            DataUpdateTimerCancellation.Dispose();
            Dispose();
        }

        public void Dispose()
        {
            //stubb
        }

        private void SetAnimation()
        {
            var counterAnimationFrame = 0.0;
            var isToAppare = true;
            DataUpdateTimerCancellation = new CancellationTokenSource();
            Device.StartTimer(
                TimeSpan.FromSeconds(0.05),
                () =>
                {
                    var AnimationPerTime = 40.0;
                    // The counter stays within 0 to 39, so the modulo leaves it unchanged. At 10,
                    // each channel is 30/40 light gray and 10/40 inner colour.
                    var cFactor = counterAnimationFrame % AnimationPerTime;
                    var R = (Color.LightGray.R * (AnimationPerTime - cFactor) +
                             CircleDoorStatus.BackgroundColor.R * cFactor) / AnimationPerTime;
                    var G = (Color.LightGray.G * (AnimationPerTime - cFactor) +
                             CircleDoorStatus.BackgroundColor.G * cFactor) / AnimationPerTime;
                    var B = (Color.LightGray.B * (AnimationPerTime - cFactor) +
                             CircleDoorStatus.BackgroundColor.B * cFactor) / AnimationPerTime;
                    ExternalCircleDoorStatus.BackgroundColor = Color.FromRgb(R, G, B);
                    // The counter climbs to 39, then falls back to 1, and repeats, so the pulse
                    // fades both ways.
                    counterAnimationFrame = isToAppare ? counterAnimationFrame + 1 : counterAnimationFrame - 1;
                    if (AnimationPerTime - 1 == counterAnimationFrame)
                        isToAppare = false;
                    if (1 == counterAnimationFrame)
                        isToAppare = true;

                    // Returning false tells Device.StartTimer to stop rescheduling this callback.
                    if (DataUpdateTimerCancellation.IsCancellationRequested)
                        return false;
                    return true;
                }
            );
        }
    }
}
