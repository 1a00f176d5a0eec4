// Stand-in for FormsAppCompatActivity of Xamarin.Forms.Platform.Android (that assembly needs the Android
// workload, which is not here): LoadApplication makes the app current, starts it and shows it on Screen;
// the activity's life cycle becomes the app's Start/Sleep/Resume, its back button the pages' back button.
using System;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using AndroidX.AppCompat.App;
using FormsApp = Xamarin.Forms.Application;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : AppCompatActivity
    {
        FormsApp _application;
        bool _started, _paused;

        /// <summary>Layout ids of the tab bar and toolbar (kept; there are no layouts to inflate here).</summary>
        public static int TabLayoutResource { get; set; }
        public static int ToolbarResource { get; set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Screen.Activity = this;
        }

        /// <summary>Makes the app current, shows its MainPage and starts it (Application.OnStart) on the main loop.</summary>
        protected void LoadApplication(FormsApp application)
        {
            _application = application ?? throw new ArgumentNullException(nameof(application));
            if (!Forms.IsInitialized) throw new InvalidOperationException("Call Forms.Init (Activity, Bundle) before LoadApplication.");
            FormsApp.SetCurrentApplication(application);
            Screen.Activity = this;
            Screen.Show(application);
            global::Android.App.AndroidHost.Post(() =>
            {
                if (!_started) { _started = true; application.SendStart(); }
                Screen.RequestUpdate();
            });
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (_paused && _application != null) { _paused = false; _application.SendResume(); }
        }

        protected override void OnPause()
        {
            base.OnPause();
            if (_application != null && !_paused) { _paused = true; _application.SendSleep(); }
        }

        protected override void OnNewIntent(Intent intent) => base.OnNewIntent(intent);

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
            => base.OnRequestPermissionsResult(requestCode, permissions, grantResults);

        /// <summary>The top page (modal or MainPage) handles back first; otherwise a modal page is popped,
        /// and with nothing left to go back to the app goes to the background (Sleep).</summary>
        public override void OnBackPressed()
        {
            var application = _application;
            if (application == null) { base.OnBackPressed(); return; }
            var modals = application.NavigationProxy.ModalStack;
            var top = modals.Count > 0 ? modals[modals.Count - 1] : application.MainPage;
            if (top != null && top.SendBackButtonPressed()) return;
            if (modals.Count > 0) { application.NavigationProxy.PopModalAsync(); return; }
            Screen.Print("[screen] back: app sent to background");
            PerformPause();
        }
    }
}
