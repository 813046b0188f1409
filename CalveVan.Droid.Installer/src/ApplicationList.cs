/*
 * Activity that shows the server applications held on MyApplication as a grouped list. OnCreate
 * creates one controller, subscribes to its install and uninstall completion events, and binds the
 * list without refreshing. Each completion calls BindData(true), which re-checks installation
 * status on the device and builds a new adapter, so button states show what is now installed.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using CalveVan.Droid.DB;
using System.Collections.Generic;
using CalveVan.Droid.Installer.Adapters;
namespace CalveVan.Droid.Installer
{
    [Activity(Label = "Application List", Icon = "@drawable/Logo",Theme="@android:style/Theme.Holo.Light")]
    public class ApplicationList : MyActivity
    {
        ListView listView;
        Activity1Adapter adapter;
        List<ServerApplicationInfo> items;

        ServerApplicationsController controller;
        # region Base Activity Methods
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Set our view from the "ApplicationsList" layout resource
            SetContentView(Resource.Layout.ApplicationsList);

            // This controller is handed to every adapter built by BindData, so installs and
            // uninstalls started from list buttons raise the completion events subscribed here.
            controller = new ServerApplicationsController(this);
            controller.UnInstallComplete += controller_UnInstallComplete;
            controller.InstallationComplete += controller_InstallationComplete;
           
            listView = FindViewById<ListView>(Resource.Id.lstApplications);
            listView.ItemSelected += listView_ItemSelected;
            
            
            BindData(false);
        }

        void listView_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
          
        }
        #endregion

        #region My Local Methods

        /// <summary>
        /// On first load (refresh false) the cached list is shown as it is. Otherwise
        /// Utilities.RefreshInstallationStatus updates it first. A new adapter is created each
        /// time, which replaces every row view.
        /// </summary>
        void BindData(bool refresh)
        {
            var app = (MyApplication)ApplicationContext;
            List<ServerApplicationInfo> applist = app.ServerApps;

            if (refresh)
            {
                applist = Utilities.RefreshInstallationStatus(this, applist);
            }

            adapter = new Activity1Adapter(this, applist, controller);
            listView.Adapter = adapter;
            if (refresh)
                adapter.NotifyDataSetChanged();
        }
        #endregion

        #region Listview & Adapter Methods
        void listView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            var app = (MyApplication)ApplicationContext;
            List<ServerApplicationInfo> applist = app.ServerApps;

            ServerApplicationInfo item = applist[e.Position];

            controller.Install(item);
        }
        #endregion

        #region Controller Events
        void controller_InstallationComplete(object source, InstallationCompleteArgs e)
        {
            BindData(true);
        }

        void controller_UnInstallComplete(object source, UnInstallCompleteArgs e)
        {
            BindData(true);
        }
        #endregion
    }
}
