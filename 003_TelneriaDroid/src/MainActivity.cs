/*
 * Sets up the Android host for the shared Xamarin.Forms app and routes notification taps into it.
 * OnCreate initializes the Forms, popup, maps, media and analytics libraries and registers
 * platform services. It then loads App, passing alarm data if the launching Intent carried any.
 * Because the activity is SingleTop, a notification tapped while it is already on top arrives
 * through OnNewIntent instead. Both paths use CheckForAlarmIntent, which returns alarm data only
 * for the logged-in user.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Firebase;
using Microsoft.AppCenter;
using MR.Gestures;
using PanCardView.Droid;
using Plugin.Media;
using Telneria.Annotations;
using Telneria.Droid.Notifications;
using Telneria.Helpers;
using Telneria.Resources;
using Telneria.Services.Data.RestApi.network;
using Telneria.Services.Notifications;
using Telneria.Services.Notifications.NotificationTypes;
using Telneria.Services.Orientation;
using Rg.Plugins.Popup;
using Rg.Plugins.Popup.Pages;
using Sharpnado.Presentation.Forms.Droid;
using System;
using Xamarin;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps.Android;
using Xamarin.Forms.Platform.Android;
using ZXing.Mobile;
using Application = Android.App.Application;

namespace Telneria.Droid
{
    /// <summary>
    /// Portrait is fixed, and listing ScreenSize and Orientation in ConfigurationChanges stops
    /// Android from recreating the activity when they change.
    /// </summary>
    [Activity(Label = "Telneria", Icon = "@mipmap/ic_launcher", Theme = "@style/MainTheme", MainLauncher = true, LaunchMode = LaunchMode.SingleTop, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainActivity : FormsAppCompatActivity
    {
        protected override async void OnCreate(Bundle savedInstanceState)
        {
            Forms.Init(this, savedInstanceState);

            MobileBarcodeScanner.Initialize(Application);


            // These layouts are assigned before base.OnCreate so the base activity inflates them.
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;

            // Workaround for WindowInsets implementation issue that doesn't consume insets.
             if ((int)Build.VERSION.SdkInt > 27)
            {
                // Window or its Attributes may be null this early, so the cutout mode is set only
                // when both exist.
                if (Window?.Attributes != null)
                {
                    // On API 28 and above, ShortEdges lets content extend into a display cutout
                    // along the short edges.
                    Window.Attributes.LayoutInDisplayCutoutMode = LayoutInDisplayCutoutMode.ShortEdges;
                }
            }
            if ((int)Build.VERSION.SdkInt >= 21)
            {
                // API 21 and above lets the app draw the system bar backgrounds itself.
                Window?.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);
            }
            StatusBar.Activity = this;

            base.OnCreate(savedInstanceState);

            // This config is handed to FormsGoogleMaps.Init below and supplies its bitmap
            // descriptor factory.
            var config = new PlatformConfig
            {
                BitmapDescriptorFactory = new BitmapConfig()
            };

            Popup.Init(this);

            Xamarin.Essentials.Platform.Init(this, savedInstanceState); // add this line to your code, it may also be called: bundle
            Forms.Init(this, savedInstanceState);
            
            SharpnadoInitializer.Initialize(loggerEnabled: false);
            Xamarin.FormsGoogleMaps.Init(this, savedInstanceState, config);
            // Registrations are done here so the services are resolvable once App is constructed.
            DependencyService.Register<Helpers.IDpendencyService, DependencyImplementation>();
            DependencyService.Register<Services.Notifications.INotificationManager, Droid.Notifications.AndroidNotificationManager>();
            DependencyService.Register<Services.Orientation.IOrientationService, Droid.AndroidOrientationService>();
            // In this async void method, everything after this await, including LoadApplication,
            // runs only after the media plugin has initialized.
            await CrossMedia.Current.Initialize();
            CardsViewRenderer.Preserve();
            FirebaseApp.InitializeApp(this);

            // A cold start from a notification carries the alarm extras on the launching Intent;
            // the App constructor receives them.
            NotificationData  alertNotificationData = CheckForAlarmIntent(Intent);
            if (alertNotificationData != null) //Check if the application was launched from a Notification
            {
                base.LoadApplication(new App(alertNotificationData));
            } else {
                base.LoadApplication(new App());
            }
            // The App Center key comes from the environment settings rather than being written
            // here.
            var str_appcenter_global_secret = EnvironmentManager.EnvSettings.APPCENTER_SECRET_ANDROID;
            AppCenter.Start(str_appcenter_global_secret, 
                  typeof(Microsoft.AppCenter.Analytics.Analytics), 
                  typeof(Microsoft.AppCenter.Crashes.Crashes));
        }
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        protected override void OnNewIntent(Android.Content.Intent intent)
        {            
            base.OnNewIntent(intent);
            // A notification tapped while the activity is on top lands here, so it is opened in
            // the already loaded App.
            NotificationData alarmNotificationData = CheckForAlarmIntent(intent);
            
            if (alarmNotificationData != null)
            {
                App.OpenNotification(alarmNotificationData);
            }
        }


        /// <summary>
        /// Checks if a intent contains alarm data and returns it if it does
        /// </summary>
        /// <param name="intent">Intent to be checked</param>
        /// <returns>Returns a AlarmNotificationData or null if the intent didn't contain alarm data</returns> 
        [CanBeNull]
        public Services.Notifications.NotificationTypes.NotificationData CheckForAlarmIntent(Intent intent)
        {
            // Login is checked before any extras are compared, so no alarm data is returned while
            // nobody is logged in.
            if (intent == null) return null;
            string alarmGuid = intent.GetStringExtra("AlarmGuid");
            string username = intent.GetStringExtra("Username");
            string locationGuid = intent.GetStringExtra("LocationGuid");
            string equipmentGuid = intent.GetStringExtra("EquipmentGuid");

            if (Services.Data.RestApi.network.Authenticator.Get().LoggedUser == null)
            { 
                return null;
            }
            // A username extra that differs from the logged-in user's name rejects the Intent, so
            // one user's alarm is not shown to another.
            if (username != null && !username.Equals(Services.Data.RestApi.network.Authenticator.Get().LoggedUser.username))
            {
                return null;
            }
            // All four extras are required: an Intent with a matching Username but no
            // EquipmentGuid passes the check above yet still returns null here.
            if (alarmGuid != null && username != null && locationGuid != null && equipmentGuid != null)
            {
                return new AlarmNotificationData(username,alarmGuid,locationGuid,equipmentGuid);
            }
            return null;
        }
    }
    /// <summary>
    /// Android creates this class through the JNI-handle constructor. The app's one application
    /// class is MainApplication; this is it under its older name.
    /// </summary>
    public class MyApp : MainApplication
    {
        /// <summary>
        /// The JNI handle and ownership flag go straight to the MainApplication constructor.
        /// </summary>
        public MyApp(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }
}
