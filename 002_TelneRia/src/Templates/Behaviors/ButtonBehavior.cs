/*
 * Turns each press and release of a Button into either a short or a long press, depending on
 * whether a one-shot timer fires before the release. Pressed raises PressedEventStarted and starts
 * the timer, the timer callback sets a flag and disposes the timer, and Released stops the timer
 * and chooses the event from that flag. Events are raised through main-thread dispatch, and timer
 * creation and disposal share a lock.
 */
using System;
using System.Threading;
using Xamarin.Forms;

namespace Telneria.Templates.Behaviors
{
    public class ButtonBehavior : Behavior<Button>
    {
        /// <summary>
        /// Default threshold, in milliseconds, before a press counts as long.
        /// </summary>
        private const int Duration = 500;
        private readonly object _syncObject = new object();
        private readonly int _duration;
        private bool _timeElapsed;
        private volatile bool _isReleased;
        private Timer _timer;

        public event EventHandler LongPressed;

        public event EventHandler ShortPressed;

        public event EventHandler PressedEventStarted;

        public ButtonBehavior()
        {
            _isReleased = true;
            _duration = Duration;
        }

        public ButtonBehavior(int duration) : this()
        {
            _duration = duration;
        }

        protected override void OnAttachedTo(Button button)
        {
            base.OnAttachedTo(button);
            // Copies the button's binding context at attach time so that bindings on the behavior
            // resolve against the same object.
            BindingContext = button.BindingContext;
            button.Pressed += Button_Pressed;
            button.Released += Button_Released;
        }

        protected override void OnDetachingFrom(Button button)
        {
            base.OnDetachingFrom(button);
            BindingContext = null;
            button.Pressed -= Button_Pressed;
            button.Released -= Button_Released;
        }

        private void DeInitializeTimer()
        {
            lock (_syncObject)
            {
                if (_timer == null)
                    return;

                // A value of -1 is Timeout.Infinite, so this cancels any pending callback before
                // disposal.
                _timer.Change(-1, -1);
                _timer.Dispose();
                _timer = null;
            }
        }

        private void InitializeTimer()
        {
            lock (_syncObject)
            {
                // The due time is _duration and the period is -1, so the timer fires once per
                // press. The flag is reset for the new press.
                _timer = new Timer(Timer_Elapsed, null, _duration, -1);
                _timeElapsed = false;
            }
        }

        private void Button_Pressed(object sender, EventArgs e)
        {
            _isReleased = false;
            Device.BeginInvokeOnMainThread(OnPressedEventStarted);
            InitializeTimer();
        }

        private void Button_Released(object sender, EventArgs e)
        {
            _isReleased = true;
            DeInitializeTimer();
            // With the default 500 ms, holding for 700 ms raises LongPressed and holding for 300
            // ms raises ShortPressed.
            if (_timeElapsed)
                Device.BeginInvokeOnMainThread(OnLongPressed);
            else
                Device.BeginInvokeOnMainThread(OnShortPressed);
        }

        protected virtual void OnLongPressed()
        {
            LongPressed?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnShortPressed()
        {
            ShortPressed?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnPressedEventStarted()
        {
            PressedEventStarted?.Invoke(this, EventArgs.Empty);
        }

        private void Timer_Elapsed(object state)
        {
            // Runs on a thread-pool thread and disposes the timer, so the later release finds it
            // null.
            _timeElapsed = true;
            DeInitializeTimer();
        }
    }
}
