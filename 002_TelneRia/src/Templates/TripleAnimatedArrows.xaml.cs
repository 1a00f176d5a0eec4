/*
 * Cycles ImagePosition through 0 up to one less than G's row count, over and over, so whatever
 * binds to it can step through the rows. StartLoopAnimation runs the loop on its own thread, sets
 * each value on the main thread, then waits Time milliseconds before the next one.
 * StopLoopAnimation, or a later start, cancels the loop through the shared token source.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TripleAnimatedArrows : ContentView
    {
		private int _imgPos = 0;
		private System.Threading.CancellationTokenSource _loopCts;
		public int Time { get; set; } = 100;
        public TripleAnimatedArrows()
        {
            // The control is its own binding context, so bindings in its view resolve against
            // ImagePosition and Time.
            this.BindingContext = this;

            InitializeComponent();
        }

        public int ImagePosition
        {
            get
            {
                return _imgPos;
            }
            set
            {
                _imgPos = value;
                this.OnPropertyChanged("ImagePosition");
            }
        }

        public void StartLoopAnimation()
        {
            // Any earlier loop is cancelled first, so only the newest loop keeps advancing the
            // position.
            _loopCts?.Cancel();
            _loopCts = new System.Threading.CancellationTokenSource();
            // The token is held locally, so each thread keeps watching its own source even after a
            // later start replaces _loopCts.
            var token = _loopCts.Token;
            var t = new System.Threading.Thread(async () =>
            {
                while (!token.IsCancellationRequested)
                {
                    for (int i = 0; i < G.RowDefinitions.Count && !token.IsCancellationRequested; i++)
                    {
                        // The value is set on the main thread because Animation throws anywhere
                        // else.
                        await Device.InvokeOnMainThreadAsync(() => Animation(i));
                        // Time is read on every step, so a change applies from the next step. With
                        // 3 rows and Time 100, each position is held for about 100 ms and a full
                        // cycle takes about 300 ms.
                        await Task.Delay(Time);
                    }
                }
            });
            t.Start();
        }

        public void StopLoopAnimation()
        {
            // The loop ends at its next token check, and ImagePosition keeps its last value.
            _loopCts?.Cancel();
        }

        private void Animation(int i)
        {
            if (!MainThread.IsMainThread)
            {
                throw new Exception("ArrowAnimation executing not in main thread");
            }
            ImagePosition = i;
        }
    }
}
