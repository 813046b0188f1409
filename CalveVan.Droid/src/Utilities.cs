/*
 * Shared helpers: creating the web service client, collecting device details for logs, and reading
 * and writing the credentials preferences. They also build alert and progress dialogs and compare
 * installed packages against server application records. Credentials live in a SharedPreferences
 * file named Credentials. GetCurrentCredentials reads that file through another package's context,
 * by default the package named in the one-argument overload. Installed-package checks use a static
 * list cached on first use, and it stays unchanged until ClearCache resets it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.App;
using Android.Content;
using Android.OS;
using CalveVan.Droid.DB;
namespace CalveVan.Droid
{
    public static class Utilities
    {

        internal static string MTServiceUser
        {
            get { return "SERVICE_USER"; }
        }
        internal static string MTServicePass
        {
            get { return "SERVICE_PASSWORD"; }
        }
        /// <summary>
        /// Each call builds a new client for the fixed endpoint with a 10000 ms timeout; the caller
        /// owns it and may change the timeout.
        /// </summary>
        public static MTA_Installer GetServiceClient()
        {
            var server = new MTA_Installer();
            server.Url = "http://ws.calvevan.example/MTA/MTA_Installer.svc";
            server.Timeout = 10000;
            return server;

        }

        /// <summary>
        /// Fills fields in order until one throws, then returns what it has. For example, if
        /// reading credentials fails, AndroidID is set but ClientID and the Build fields keep their
        /// defaults.
        /// </summary>
        public static DeviceInfo GetDeviceInfo(Context a)
        {
            var info = new DeviceInfo();
            try
            {

                info.AndroidID = Android.Provider.Settings.Secure.GetString(
                   a.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
                // Reads the client number from the default credentials package, so this step
                // throws, and stops filling, when that package is absent.
                info.ClientID = GetCurrentCredentials(a).ClientNo;

                info.Manufacturer = Build.Manufacturer;
                info.ModelName = Build.Model;
                info.ProductName = Build.Product;
                info.SerialNum = "";
                info.AndroidVersion = Android.OS.Build.VERSION.Release;
                info.Brand = Android.OS.Build.Brand;
            }
            catch (Exception)
            {
            }
            return info;
        }


        /// <summary>
        /// Starts the log call asynchronously and neither waits for it nor checks its result; the
        /// device is identified by the Android ID from GetDeviceInfo.
        /// </summary>
        public static void CreateDeviceLog(Context a, string Subject, string Description, DeviceLogType logType)
        {
            var log = new DeviceLogInfo();
            log.Subject = Subject;
            log.Description = Description;
            log.LogType = logType;
            var client = Utilities.GetServiceClient();
            client.CreateDeviceLogAsync(Utilities.GetDeviceInfo(a).AndroidID, log);
        }

        /// <summary>
        /// Default credentials source: the preference file of the package named here.
        /// </summary>
        public static LoginCredentials GetCurrentCredentials(Context a)
        {
            return GetCurrentCredentials(a, "com.CalveVan.Droid.Installer");
        }

        public static LoginCredentials GetCurrentCredentialsFromPackage(Context a, string Package)
        {
            return GetCurrentCredentials(a, Package);
        }

        /// <summary>
        /// Reads ClientNo and SecurityCode from that package's Credentials preferences;
        /// CreatePackageContext throws if the package is not installed.
        /// </summary>
        public static LoginCredentials GetCurrentCredentials(Context a, string Package)
        {
            var credPack = a.CreatePackageContext(Package, Android.Content.PackageContextFlags.IgnoreSecurity);
            var pref = credPack.GetSharedPreferences("Credentials", FileCreationMode.WorldReadable);
            int clientNo = 0;
            // ClientNo is stored as text. A missing or non-numeric value leaves 0; for example,
            // "abc" gives client 0.
            int.TryParse(pref.GetString("ClientNo", "0"), out clientNo);
            // A missing security code comes back as the text NoValue.
            var securityCode = pref.GetString("SecurityCode", "NoValue");


           
            return new LoginCredentials(clientNo, securityCode);
        }

        /// <summary>
        /// Writes to the calling activity's own package, so GetCurrentCredentials reads these
        /// values back only when its Package argument names that package.
        /// </summary>
        public static void SetCurrentCredentials(Activity a, LoginCredentials credentials)
        {

            var pref = a.GetSharedPreferences("Credentials", FileCreationMode.WorldReadable);
            var edit = pref.Edit();
            edit.PutString("ClientNo", credentials.ClientNo.ToString());
            edit.PutString("SecurityCode", credentials.SecurityCode);
            // Commit writes synchronously before returning, so a read right after it sees the new
            // values.
            edit.Commit();
        }

        /// <summary>
        /// Create runs before the setters, so title, message, icon and cancelable are applied to
        /// the dialog itself; the caller adds buttons and calls Show.
        /// </summary>
        public static AlertDialog CreateDialog(Activity currentActivity, string title, string message, bool cancelable, int icon)
        {
            AlertDialog.Builder alert = new AlertDialog.Builder(currentActivity);
            AlertDialog dialog = alert.Create();
            dialog.SetTitle(title);
            dialog.SetMessage(message);
            dialog.SetIcon(icon);
            dialog.SetCancelable(cancelable);

            return dialog;
        }

        public static AlertDialog CreateDialog(Activity currentActivity, string title, string message, bool cancelable)
        {
            return CreateDialog(currentActivity, title, message, cancelable, Android.Resource.Drawable.IcDialogAlert);
        }

        /// <summary>
        /// Non-cancelable by default, so back and outside taps do not close it and the caller must
        /// add a button that does.
        /// </summary>
        public static AlertDialog CreateDialog(Activity currentActivity, string title, string message)
        {
            return CreateDialog(currentActivity, title, message, false, Android.Resource.Drawable.IcDialogAlert);
        }

        /// <summary>
        /// Always uses the horizontal style; with max 100 and progress 25 the bar shows a quarter,
        /// and indeterminate true shows animation instead. The caller must call Show.
        /// </summary>
        public static ProgressDialog CreateProgressDialog(Activity currentActivity, string title, string message, bool indeterminate, bool cancelable, int max, int progress)
        {
            ProgressDialog dialog = new ProgressDialog(currentActivity);
            dialog.SetTitle(title);
            dialog.SetMessage(message);
            dialog.Max = max;
            dialog.SetProgressStyle(ProgressDialogStyle.Horizontal);
            dialog.Progress = progress;
            dialog.Indeterminate = indeterminate;
            dialog.SetCancelable(cancelable);
            return dialog;
        }
        /// <summary>
        /// Installed applications, fetched on first request and shared across all activities until
        /// ClearCache sets this back to null.
        /// </summary>
        static IList<Android.Content.PM.ApplicationInfo> installedAndroidApps;
        /// <summary>
        /// The first call queries the package manager; later calls return the same list, whatever
        /// activity is passed.
        /// </summary>
        internal static IList<Android.Content.PM.ApplicationInfo> InstalledAndroidApps ( Activity a ) {
            if (installedAndroidApps == null) {
                installedAndroidApps =
                a.ApplicationContext.PackageManager.GetInstalledApplications(Android.Content.PM.PackageInfoFlags
                                                                                 .MetaData);
            }
            return installedAndroidApps;
        }
        /// <summary>
        /// Clear any cached  information after installing an application.
        /// </summary>
        public static void ClearCache() {
            installedAndroidApps = null;
        }
        /// <summary>
        /// Updates the given records in place and returns the same list. For each installed record,
        /// IsUpgradeable queries the package manager again.
        /// </summary>
        public static List<ServerApplicationInfo> RefreshInstallationStatus(Activity currentActivity, List<DB.ServerApplicationInfo> apps)
        {
         

            foreach (var app in apps)
            {
                app.IsInstalled = Utilities.IsInstalled(currentActivity, app.ApplicationName);
                app.IsUpgradeable = Utilities.IsUpgradeable(currentActivity, app);
            }
            return apps;

        }

        /// <summary>
        /// Returns Not Installed, or Upgrade Available or Up To Date followed by the installed
        /// VersionName.
        /// </summary>
        public static string InstalledTitle(Activity a, ServerApplicationInfo appInfo)
        {

            if (IsInstalled(a, appInfo.ApplicationName))
            {
                var result = InstalledAndroidApps(a);

                // IsInstalled has just found this package, so app is not null here;
                // SingleOrDefault throws if two entries share the name.
                var app = result.Where(i => i.PackageName == appInfo.ApplicationName).SingleOrDefault();
                var packInfo = a.ApplicationContext.PackageManager.GetPackageInfo(app.PackageName, Android.Content.PM.PackageInfoFlags.MetaData);

                if (IsUpgradeable(a, appInfo))
                {
                    return "Upgrade Available. Installed Version:" + packInfo.VersionName;

                }
                else
                {
                    return "Up To Date. Installed Version: " + packInfo.VersionName;
                }

               
            }
            return "Not Installed";
        }
        /// <summary>
        /// Searches only the cached list, so a package installed after the cache was filled reads
        /// as not installed until ClearCache runs.
        /// </summary>
        public static bool IsInstalled(Activity a, string  appname)
        {

                var result = InstalledAndroidApps(a);

                var app = result.Where(i => i.PackageName == appname).SingleOrDefault();
                if (app != null)
                {
                    return true;
                }
                else
                return false;

        }
        /// <summary>
        /// True only when installed and the installed VersionCode is below the server's: installed
        /// 5 and server 7 gives true, while equal codes give false.
        /// </summary>
        public static bool IsUpgradeable(Activity a, ServerApplicationInfo appInfo)
        {

            if (IsInstalled(a, appInfo.ApplicationName))
            {
                var result = InstalledAndroidApps(a);

                var app = result.Where(i => i.PackageName == appInfo.ApplicationName).SingleOrDefault();
                var packInfo = a.ApplicationContext.PackageManager.GetPackageInfo(app.PackageName,Android.Content.PM.PackageInfoFlags.MetaData);

                if (packInfo !=null && packInfo.VersionCode < appInfo.VersionCode)
                    return true;
              
            }
            return false;
        }
        /// <summary>
        /// Mirror of IsUpgradeable: true when the installed VersionCode is higher, for example
        /// installed 7 and server 5.
        /// </summary>
        public static bool IsDowngradeable(Activity a, ServerApplicationInfo appInfo)
        {

            if (IsInstalled(a, appInfo.ApplicationName))
            {
                var result = InstalledAndroidApps(a);

                var app = result.Where(i => i.PackageName == appInfo.ApplicationName).SingleOrDefault();
                var packInfo = a.ApplicationContext.PackageManager.GetPackageInfo(app.PackageName, Android.Content.PM.PackageInfoFlags.MetaData);

                if (packInfo != null && packInfo.VersionCode > appInfo.VersionCode)
                    return true;

            }
            return false;
        }
    }
}
