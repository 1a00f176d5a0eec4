using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;

using Telneria.Pages;
using Telneria.Pages.Welcome;
using Telneria.Pages.MainPage;
using Telneria.Helpers;
using Telneria.Models.EventArgs;
using Telneria.Services.Live;
using Telneria.Services.ApplicationLink;
using Telneria.Utilities.Extensions;
using Telneria.Services.iBeacon;
using Telneria.Services.Sales;
using Telneria.Services.Update;
using Telneria.Commands;
using Telneria.Models.Uis.AppMenus;
using Telneria.Utilities.RxFuncScheduler.Interfaces;
using Telneria.Services.Ui;
using Telneria.Services.Database;
using Telneria.Services.Identity;
using TelneRia.Mocks.Services.EndOfDay;
using Telneria.Utilities.RxFuncScheduler;
using Telneria.Bluetooth;
using Telneria.Utilities.BluetoothFuncScheduler.Interfaces;
using Plugin.Settings;
using Telneria.Services.Printers;
using Telneria.Services.Tooltips;
using Telneria.Services.Iris;
using Telneria.Services.FlowerDataService;
using Telneria.Helpers.LocalizationResources;
using Telneria.Services.Cartridges;
using Telneria.Services.Maintenance;
using Plugin.Settings.Abstractions;
using Telneria.Constants;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace Telneria
{
    public partial class App : Application
    {
        #region PROPERTIES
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
