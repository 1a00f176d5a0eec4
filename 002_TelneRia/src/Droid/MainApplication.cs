using System;

using Android.App;
using Android.Runtime;
using Android.Content;

namespace Telneria.Droid
{
    [Application]
    public partial class MainApplication : Application
    {
        private static MainApplication _sharedInstance = null;

        /// <summary>
        /// Holds null until OnCreate runs. The app can be started by an Intent before any page
        /// exists, so this gives code a reference to the application in that case.
        /// </summary>
        public static MainApplication SharedInstance
        {
            get => _sharedInstance;
        }

        public MainApplication(IntPtr handle, JniHandleOwnership transer) : base(handle, transer)
        {
        }

        public override void OnCreate()
        {
            base.OnCreate();
            //::L'app viene inizializzata anche prima dell'avvio da parte di un Intent. Serve un riferimento in qualche modo
            _sharedInstance = this;
        }

        public override void OnTerminate()
        {
            base.OnTerminate();
        }
    }
}
