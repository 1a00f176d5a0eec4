using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;

using Telneria.Pages;
using Telneria.Helpers;
using Telneria.Services.Live;
using Telneria.Services.Ui;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using Telneria.Constants;
using Telneria.Pages.Main;
using Telneria.Services.Data.RestApi.network;
using Telneria.Services.Navigation;
using Telneria.Services.Notifications.NotificationTypes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace Telneria
{
    public partial class App : Application
    {
        /// <summary>
        /// The start: the splash page as the root of the navigation; it gets the position and
        /// logs in.
        /// </summary>
        public App() : this(null)
        {
        }

        /// <param name="notificationData">the notification the app was opened from, if any</param>
        public App(NotificationData notificationData)
        {
            InitializeComponent();

            PendingNotification = notificationData;
            NavigationService = new ViewNavigationService();
            MainPage = NavigationService.SetRootPage(new SplashPage());
        }

        #region PROPERTIES
        public static INavigationService NavigationService { get; private set; }

        /// <summary>The main menu page once the user is in; null before.</summary>
        public static FlyoutMenuPage FlyoutMenuPage { get; set; }

        /// <summary>The notification the app was opened from, shown once the user is in.</summary>
        public static NotificationData PendingNotification { get; set; }

        /// <summary>The logged-in user's username; null before login.</summary>
        public static string ProslinkUsername => Authenticator.Get().LoggedUser?.username;

        public static App SharedInstance
        {
            get
            {
                return (App)Current;
            }
        }

        /// <summary>
        /// Static and settable, so every caller shares whichever instance was assigned last.
        /// </summary>
        public static LiveServices LiveServices { get; set; }

        /// <summary>
        /// Indica se esiste un aggiornamento obbligatorio o meno
        /// </summary>
        /// <returns></returns>
        public static bool? IsMandatoryUpdateAvailable
        {
            get;
            set;
        }

        /// <summary>
        /// Only the "u-demo" user gets its own style resources. Every other user name, including
        /// null, falls to the default list.
        /// </summary>
        public static IStyleResourceKeyProvider CurrentStyleResourceKeyProvider
        {
            get
            {
                switch(ProslinkUsername)
                {
                    default:
                        return TelneriaDefaultStyleResourcesList.Instance;
                    case "u-demo":
                        return SelvivioStyleResourcesList.Instance;
                }
            }
        }

        /// <summary>
        /// Both branches currently return the same theme, so the user name has no effect on the
        /// result yet.
        /// </summary>
        public static Theme CurrentTheme
        {
            get
            {
                switch (ProslinkUsername)
                {
                    default:
                        return Theme.Telneria;
                    case "u-demo":
                        return Theme.Telneria;
                }
            }
        }
        #endregion

        #region METHODS
        /// <summary>
        /// Passa da uno stile ad un'altro.
        /// </summary>
        /// <param name="appTheme">Il tema</param> 
        public void SwitchActiveStylePackage(IStyleResourceKeyProvider appTheme)
        {
            // The package path is read as a relative URI, so it must point to a resource inside
            // the app assembly.
            ResourceDictionary activeStyle = new ResourceDictionary
            {
                Source = new System.Uri(appTheme.ActiveStylePackageResourcePath, UriKind.Relative)
            };
            Resources.Add(activeStyle);
        }
        #endregion
    }
}
