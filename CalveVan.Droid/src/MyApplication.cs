/*
 * Registered Android application object that keeps one shared list of server application info for
 * the process; the list stays null until code assigns it through ServerApps.
 */
using Android.App;
using Android.Runtime;
using CalveVan.Droid.DB;
using System.Collections.Generic;

namespace CalveVan.Droid
{
    [Application]
    public class MyApplication : Application
    {
        private List<ServerApplicationInfo> serverApps;
        /// <summary>
        /// Xamarin.Android uses this handle constructor when the runtime wraps the Java-created
        /// application instance.
        /// </summary>
        public MyApplication(System.IntPtr handle, JniHandleOwnership transfer)
          : base(handle, transfer)
        {

        }

        public List<ServerApplicationInfo> ServerApps
        {
            get { return serverApps; }
            set { serverApps = value; }
        }
    }
}
