/*
 * Runs the device side of a client's server-managed app catalogue: signing in, fetching the
 * client's app list and preferences, installing apps from Google Play or a hosted URL,
 * uninstalling, launching, and reporting installed versions back to the service. Most operations
 * start work against the Activity given to the constructor and a service client from Utilities,
 * then report through one of the public events instead of a return value. Network work runs
 * asynchronously (service Async calls, WebClient.DownloadFileAsync or a background Thread), while
 * dialogs and HUDs are created through RunOnUiThread. Once the user acknowledges an install or
 * uninstall, SaveDeviceApplications re-reads installation status and uploads it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.ComponentModel;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using System.IO;
using System.Threading;
using Android.Widget;
using System.Security.Cryptography;
using System.Net.NetworkInformation;
using Java.IO;
using Android.Views;

namespace CalveVan.Droid
{
    public class ServerApplicationsController
    {
        /// <summary>
        /// Every dialog, intent launch, package lookup and preference write goes through this
        /// Activity, so it must stay alive while async callbacks can still fire.
        /// </summary>
        private Activity _currentActivity;
        /// <summary>
        /// Static, so it is shared by every instance: the download, app-list and login paths each
        /// assign it and later dismiss whatever it holds at that moment, so overlapping requests
        /// dismiss the newest dialog.
        /// </summary>
        public static ProgressDialog progress;
        public event LoginCompleteEvent LoginComplete;
        public event GetServerApplicationsCompleteEvent GetApplicationsComplete;
        public event InstallationCompleteEvent InstallationComplete;
        public event UnInstallCompleteEvent UnInstallComplete;
        public event UpgradeCompleteEvent UpgradeComplete;
        public event GetClientPreferencesCompleteEvent GetClientPreferencesComplete;

        public ServerApplicationsController(Activity _p_currentActivity)
        {
            _currentActivity = _p_currentActivity;
        }

        public void Run(CalveVan.Droid.DB.ServerApplicationInfo app)
        {
            Run(app.ApplicationName);
        }

        /// <summary>
        /// GetLaunchIntentForPackage yields null when the package has no launchable activity, for
        /// example when it is not installed, and the method then returns without any message or
        /// event.
        /// </summary>
        public void Run(string app)
        {
            var intent = _currentActivity.PackageManager.GetLaunchIntentForPackage(app);
            if (intent == null)
                return;
            intent.AddCategory(Intent.CategoryLauncher);
            _currentActivity.StartActivity(intent);
        }

        public void Upgrade(string app)
        {
            var installedApp = Utilities.InstalledAndroidApps(_currentActivity).Where(i => i.PackageName == app).SingleOrDefault();
            if (installedApp != null)
            {
                _currentActivity.ApplicationContext.PackageManager.GetPackageInfo(installedApp.PackageName, PackageInfoFlags.MetaData);
            }
        }

        public void Upgrade(CalveVan.Droid.DB.ServerApplicationInfo app)
        {
            Install(app);
        }

        /// <summary>
        /// The cache is cleared first so that later installed-status checks see fresh package data;
        /// every source other than GooglePlay falls through to a download from HostedUrl.
        /// </summary>
        public void Install(CalveVan.Droid.DB.ServerApplicationInfo app)
        {
            Utilities.ClearCache();
            if (app.InstallFrom == CalveVan.Droid.DB.InstallFromLocation.GooglePlay)
            {
                InstallFromGooglePlay(app.ApplicationName);
            }
            else
            {
                InstallFromHostedUrl(app.ApplicationName, app.ApplicationTitle, app.HostedUrl, app.FileName);
            }
        }

        /// <summary>
        /// The confirmation alert is shown before the store page opens, so it is waiting when the
        /// user returns; logging, uploading installed apps and InstallationComplete all happen only
        /// when Ok is tapped, not when the store finishes.
        /// </summary>
        public void InstallFromGooglePlay(string AppName)
        {
            var alert = Utilities.CreateDialog(_currentActivity, "CalveVan", "Installation is complete");
            alert.SetButton("Ok", (s, ee) =>
            {
                Utilities.CreateDeviceLog(_currentActivity, "InstallFromGooglePlay", "Successfully installed " + AppName + " from Google Play", CalveVan.Droid.DB.DeviceLogType.Installation);
                SaveDeviceApplications();
                CreateShortCut(AppName);
                if (InstallationComplete != null)
                {
                    InstallationComplete(this, new InstallationCompleteArgs());
                }
            });
            alert.Show();
            var appStoreIntent = new Intent(Intent.ActionView).SetData(Android.Net.Uri.Parse("market://details?id=" + AppName));
            _currentActivity.StartActivity(appStoreIntent);
        }

        public void CreateShortCut(string AppName)
        {
        }

        /// <summary>
        /// Flow: validate the file name, show a cancellable horizontal progress dialog, download
        /// into the public Downloads folder, then on completion either report the error, hand the
        /// APK to the system installer, or, on cancel, raise InstallationComplete straight away.
        /// </summary>
        public void InstallFromHostedUrl(string AppName, string AppTitle, string Url, string filename)
        {
            // A filename that resolves outside Downloads yields null; the method then only shows
            // an alert and returns, so no progress dialog, download or event follows.
            var downloadPath = ResolveDownloadPath(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads).ToString() + "/", filename);
            if (downloadPath == null)
            {
                _currentActivity.RunOnUiThread(() =>
                {
                    var alert = Utilities.CreateDialog(_currentActivity, "CalveVan", "Invalid file name: " + filename);
                    alert.SetButton("OK", (ss, eee) =>
                    {
                        System.Console.WriteLine("OK Button clicked, alert dismissed");
                    });
                    alert.Show();
                });
                return;
            }

            // Posted to the UI thread, so on a background caller the dialog may appear after the
            // download has already started; the progress handler relies on the static field being
            // set by then.
            _currentActivity.RunOnUiThread(() =>
            {
                progress = Utilities.CreateProgressDialog(_currentActivity, "Downloading Application", "Downloading " + AppTitle + "", false, true, 100, 0);
                progress.SetProgressStyle(ProgressDialogStyle.Horizontal);
                progress.CancelEvent += new EventHandler(progress_CancelEvent);
                progress.Show();
            });

            // The client is kept in a field so progress_CancelEvent can cancel it; a second call
            // replaces it, after which Cancel affects only the newest download.
            webClient = new WebClient();
            webClient.Credentials = new NetworkCredential("calvevan", "PASSWORD_PLACEHOLDER");
            webClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(webClient_DownloadProgressChanged);
            var destinationFolder = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads).ToString() + "/";
            // Creates the Downloads folder when it is missing so DownloadFileAsync has a place to
            // write.
            if (!System.IO.Directory.Exists(destinationFolder))
            {
                Directory.CreateDirectory(destinationFolder);
            }
            webClient.DownloadFileCompleted += delegate(object s, AsyncCompletedEventArgs ee)
            {
                // Dismissed first on every outcome, including cancellation, so the dialog never
                // stays open after the transfer ends.
                _currentActivity.RunOnUiThread(() => { progress.Dismiss(); });
                if (!ee.Cancelled)
                {
                    if (ee.Error != null)
                    {
                        _currentActivity.RunOnUiThread(() =>
                        {
                            var alert = Utilities.CreateDialog(_currentActivity, "CalveVan", ee.Error.ToString());
                            alert.SetButton("OK", (ss, eee) =>
                            {
                                System.Console.WriteLine("OK Button clicked, alert dismissed");
                            });
                            alert.Show();
                        });
                    }
                    else
                    {
                        // The success alert's Ok handler does the logging, uploading and
                        // InstallationComplete, so these wait for the user, not for the package
                        // installer.
                        _currentActivity.RunOnUiThread(() =>
                        {
                            var alert = Utilities.CreateDialog(_currentActivity, "CalveVan", "Installation is complete");
                            alert.SetButton("Ok", (ss, eee) =>
                            {
                                Utilities.CreateDeviceLog(_currentActivity, "InstallFromHostedUrl", "Successfully installed " + AppName + "", CalveVan.Droid.DB.DeviceLogType.Installation);
                                SaveDeviceApplications();
                                CreateShortCut(AppName);
                                if (InstallationComplete != null)
                                {
                                    InstallationComplete(this, new InstallationCompleteArgs());
                                }
                            });
                            alert.Show();

                        });

                        // Opens the downloaded file with the APK MIME type, which hands it to the
                        // system package installer; the same downloadPath given to
                        // DownloadFileAsync is used.
                        var intent = new Intent(Intent.ActionView);
                        intent.SetDataAndType(Android.Net.Uri.FromFile(new Java.IO.File(downloadPath)), "application/vnd.android.package-archive");
                        _currentActivity.StartActivity(intent);

                    }
                }
                else
                {
                    // A cancelled download still raises InstallationComplete so listeners can
                    // leave their waiting state; an error raises nothing beyond the alert.
                    _currentActivity.RunOnUiThread(() =>
                    {
                        if (InstallationComplete != null)
                        {
                            InstallationComplete(this, new InstallationCompleteArgs());
                        }
                    });
                }
            };
            webClient.DownloadFileAsync(new Uri(Url), downloadPath);
        }

        /// <summary>
        /// Returns the full path only when it lies strictly inside the folder. With folder
        /// /sdcard/Download/ and filename app.apk the result is /sdcard/Download/app.apk;
        /// ../app.apk resolves to /sdcard/app.apk and an empty name resolves to the folder itself,
        /// and both give null.
        /// </summary>
        private static string ResolveDownloadPath(string folder, string filename)
        {
            var baseFolder = Path.GetFullPath(folder);
            // Adding the trailing separator keeps the prefix test from accepting a sibling such as
            // /sdcard/Download2/x.apk, which also starts with /sdcard/Download.
            if (!baseFolder.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                baseFolder += Path.DirectorySeparatorChar;
            }
            // Path.Combine returns filename unchanged when it is rooted, so an absolute name is
            // tested like any other and rejected unless it points into the folder.
            var target = Path.GetFullPath(Path.Combine(baseFolder, filename));
            if (target.Length > baseFolder.Length && target.StartsWith(baseFolder, StringComparison.Ordinal))
            {
                return target;
            }
            return null;
        }

        WebClient webClient;
        void progress_CancelEvent(object sender, EventArgs e)
        {
            webClient.CancelAsync();
        }
        /// <summary>
        /// ProgressPercentage runs from 0 to 100 and is copied straight into the dialog's progress
        /// value.
        /// </summary>
        void webClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            progress.SetProgressStyle(ProgressDialogStyle.Horizontal);
            progress.Progress = e.ProgressPercentage;
        }

        public void UnInstall(CalveVan.Droid.DB.ServerApplicationInfo app)
        {
            UnInstall(app.ApplicationName);
        }

        /// <summary>
        /// The system uninstall screen is started and the "complete" alert is posted at once,
        /// without waiting for the result; logging, re-uploading and UnInstallComplete happen when
        /// Ok is tapped. An app that is not installed raises UnInstallComplete immediately.
        /// </summary>
        public void UnInstall(string appname)
        {
            Utilities.ClearCache();
            if (Utilities.IsInstalled(_currentActivity, appname))
            {
                var uninstall = new Intent(Intent.ActionDelete, Android.Net.Uri.FromParts("package", appname, null));
                _currentActivity.StartActivity(uninstall);
                _currentActivity.RunOnUiThread(() =>
                {
                    var alert = Utilities.CreateDialog(_currentActivity, "CalveVan", "UnInstall is complete");
                    alert.SetButton("Ok", (s, ee) =>
                    {
                        Utilities.CreateDeviceLog(_currentActivity, "Uninstall Application", "Successfully uninstalled " + appname + "", CalveVan.Droid.DB.DeviceLogType.Removal);
                        SaveDeviceApplications();
                        Utilities.ClearCache();
                        if (UnInstallComplete != null)
                        {
                            UnInstallComplete(this, new UnInstallCompleteArgs());
                        }
                    });
                    alert.Show();
                });

            }
            else
            {
                Utilities.ClearCache();
                if (UnInstallComplete != null)
                {
                    UnInstallComplete(this, new UnInstallCompleteArgs());
                }
            }
        }

        /// <summary>
        /// Raises InstallationComplete with empty arguments whatever request or result code
        /// arrives.
        /// </summary>
        protected void onActivityResult(int requestCode, int resultCode, Intent data)
        {
            if (InstallationComplete != null)
            {
                InstallationComplete(this, new InstallationCompleteArgs());
            }
        }

        /// <summary>
        /// The service call is made synchronously on a new thread, and each returned key and value
        /// is written to the private ClientPreferences store. The completion event is posted to the
        /// UI thread after the SetPreference writes, which are queued there in order first, so
        /// preferenceError already reflects any write failure when it is checked. Any exception
        /// from the call goes to the event instead.
        /// </summary>
        public void GetClientPreferences(LoginCredentials _p_credentials, string _p_category)
        {
            // Reset per request so a failure from an earlier run is not reported again.
            preferenceError = null;
            _currentActivity.RunOnUiThread(() =>
            {
                AndroidHUD.AndHUD.Shared.Show(_currentActivity, "Preferences", -1, AndroidHUD.MaskType.Clear);
            });
            new Thread(new ThreadStart(delegate
            {
                try
                {

                    var server = Utilities.GetServiceClient();
                    var _preferences = server.GetClientPreferences(_p_credentials.ClientNo, _p_credentials.SecurityCode, _p_category).ToList();
                    foreach (var preference in _preferences)
                    {
                        SetPreference(_currentActivity, "ClientPreferences", preference.PreferenceKey, preference.PreferenceValue, FileCreationMode.Private);
                    }
                    _currentActivity.RunOnUiThread(() =>
                    {
                        AndroidHUD.AndHUD.Shared.Dismiss(_currentActivity);
                        if (GetClientPreferencesComplete != null)
                        {
                            GetClientPreferencesComplete(this, preferenceError == null ? new GetClientPreferencesCompleteArgs(_preferences) : new GetClientPreferencesCompleteArgs(preferenceError));
                        }
                    });
                }
                catch (Exception ex)
                {
                    _currentActivity.RunOnUiThread(() =>
                    {
                        AndroidHUD.AndHUD.Shared.Dismiss(_currentActivity);
                        if (GetClientPreferencesComplete != null)
                        {
                            GetClientPreferencesComplete(this, new GetClientPreferencesCompleteArgs(ex));
                        }
                    });
                }
                
            })).Start(); 
        }

        /// <summary>
        /// Same storage steps as GetClientPreferences, but the event is raised directly on the
        /// callback's thread while only the HUD dismissal is posted to the UI thread.
        /// </summary>
        private void server_GetClientPreferencesCompleted(object sender, CalveVan.Droid.DB.GetClientPreferencesCompletedEventArgs e)
        {
            preferenceError = null;
            if (e.Error == null)
            {
                var _preferences = e.Result.ToList();
                foreach (var preference in _preferences)
                {
                    SetPreference(_currentActivity, "ClientPreferences", preference.PreferenceKey, preference.PreferenceValue, FileCreationMode.Private);
                }
                if (GetClientPreferencesComplete != null)
                {
                    GetClientPreferencesComplete(this, preferenceError == null ? new GetClientPreferencesCompleteArgs(_preferences) : new GetClientPreferencesCompleteArgs(preferenceError));
                }
            }
            else
            {
                if (GetClientPreferencesComplete != null)
                {
                    GetClientPreferencesComplete(this, new GetClientPreferencesCompleteArgs(e.Error));
                }
            }
            _currentActivity.RunOnUiThread(() =>
            {
                AndroidHUD.AndHUD.Shared.Dismiss(_currentActivity);
            });
        }

        public void GetPreference(Activity _p_activity, string _p_category, string _p_key, string _p_value)
        {
            var credentials = Utilities.GetCurrentCredentials(_currentActivity);
            ISharedPreferences _prefs = _currentActivity.CreatePackageContext("com.CalveVan.Droid.Installer", PackageContextFlags.IgnoreSecurity).GetSharedPreferences("Credentials", FileCreationMode.WorldReadable);
            int cno = 0;
            int.TryParse(_prefs.GetString("ClientNo", "0"), out cno);
            string scode = _prefs.GetString("SecurityCode", "NoValue");
        }

        /// <summary>
        /// Written by SetPreference inside its UI-thread action; a later write failure overwrites
        /// an earlier one, so only the last exception is reported.
        /// </summary>
        Exception preferenceError;
        /// <summary>
        /// The write runs inside RunOnUiThread, so a call from a background thread returns before
        /// it happens, and a failure is recorded in preferenceError instead of being thrown to the
        /// caller.
        /// </summary>
        private void SetPreference(Activity _p_activity, string _p_category, string _p_key, string _p_value, FileCreationMode _p_filemode)
        {
            _p_activity.RunOnUiThread(() =>
            {
                try
                {
                    var _prefs = _p_activity.GetSharedPreferences(_p_category, _p_filemode);
                    // These two keys are stored as ints, so int.Parse must succeed; a value like
                    // "30" is saved as 30, while "abc" throws and lands in preferenceError. Every
                    // other key is stored as a string.
                    if ((_p_key == "MTW_GPSPINGTIME") || (_p_key == "MTW_GPSMINDISTANCE"))
                    {
                        _prefs.Edit().PutInt(_p_key, int.Parse(_p_value)).Commit();
                    }
                    else
                    {
                        _prefs.Edit().PutString(_p_key, _p_value).Commit();
                    }
                }
                catch (Exception ex)
                {
                    preferenceError = ex;
                }
            });
        }

        /// <summary>
        /// A new service client is made and subscribed on each call, so each handler is attached to
        /// one request only; the indeterminate dialog is dismissed by the completion handler.
        /// </summary>
        public void GetClientApplications(LoginCredentials credentials)
        {
            _currentActivity.RunOnUiThread(() =>
            {
                progress = ProgressDialog.Show(_currentActivity, "Please Wait...", "Downloading Application List", true);
            });
            var server = Utilities.GetServiceClient();
            server.GetClientAppsCompleted += new CalveVan.Droid.DB.GetClientAppsCompletedEventHandler(server_GetClientApplicationsCompleted);
            server.GetClientAppsAsync(credentials.ClientNo, credentials.SecurityCode);
        }

        /// <summary>
        /// The returned list is passed through RefreshInstallationStatus before
        /// GetApplicationsComplete is raised; the event is raised directly from the service
        /// callback, not via RunOnUiThread.
        /// </summary>
        private void server_GetClientApplicationsCompleted(object sender, CalveVan.Droid.DB.GetClientAppsCompletedEventArgs e)
        {
            _currentActivity.RunOnUiThread(() =>
            {
                progress.Dismiss();
            });
            if (e.Error == null)
            {
                var apps = e.Result.ToList();
                apps = Utilities.RefreshInstallationStatus(_currentActivity, apps);
                if (GetApplicationsComplete != null)
                {
                    GetApplicationsComplete(this, new GetServerApplicationsCompleteArgs(apps));
                }
            }
            else if (GetApplicationsComplete != null)
            {
                GetApplicationsComplete(this, new GetServerApplicationsCompleteArgs(e.Error));
            }
        }

        /// <summary>
        /// The device info from Utilities is sent along with the client number and security code.
        /// </summary>
        public void GetClientByUsernamePassword(LoginCredentials credentials)
        {
            _currentActivity.RunOnUiThread(() =>
            {
                progress = ProgressDialog.Show(_currentActivity, "Please Wait...", "Logging In", true);
            });
            var server = Utilities.GetServiceClient();
            server.GetClientByUsernamePasswordCompleted += new CalveVan.Droid.DB.GetClientByUsernamePasswordCompletedEventHandler(server_GetClientByUsernamePasswordCompleted);
            server.GetClientByUsernamePasswordAsync(credentials.ClientNo, credentials.SecurityCode, Utilities.GetDeviceInfo(_currentActivity));
        }
        /// <summary>
        /// A null result without an error means the service found no matching client and is
        /// reported as a failed login with no client; a transport or service error is passed on as
        /// the exception.
        /// </summary>
        private void server_GetClientByUsernamePasswordCompleted(object sender, CalveVan.Droid.DB.GetClientByUsernamePasswordCompletedEventArgs e)
        {
            _currentActivity.RunOnUiThread(() =>
            {
                progress.Dismiss();
            });
            if (e.Error == null)
            {
                var client = e.Result;
                if (client == null)
                {
                    if (LoginComplete != null)
                    {
                        LoginComplete(this, new LoginCompleteArgs(false, null));
                    }
                }
                else
                {
                    if (LoginComplete != null)
                    {
                        LoginComplete(this, new LoginCompleteArgs(true, client));
                    }
                }
            }
            else
            {
                if (LoginComplete != null)
                {
                    LoginComplete(this, new LoginCompleteArgs(e.Error));
                }
            }
        }

        /// <summary>
        /// Same pattern as the login request, keyed by category, app key and install key; the
        /// result goes to LoginComplete.
        /// </summary>
        public void GetClientByInstallKey(string Category, string AppKey, string InstallKey)
        {
            _currentActivity.RunOnUiThread(() =>
            {
            });
            var server = Utilities.GetServiceClient();
            server.GetClientByInstallKeyCompleted += new CalveVan.Droid.DB.GetClientByInstallKeyCompletedEventHandler(server_GetClientByInstallKeyCompleted);
            server.GetClientByInstallKeyAsync(Category, AppKey, InstallKey);
        }

        /// <summary>
        /// Reports results exactly as the username/password handler does: null client means
        /// failure, a non-null client means success, an error is passed on.
        /// </summary>
        private void server_GetClientByInstallKeyCompleted(object sender, CalveVan.Droid.DB.GetClientByInstallKeyCompletedEventArgs e)
        {
            _currentActivity.RunOnUiThread(() =>
            {
                AndroidHUD.AndHUD.Shared.Dismiss(_currentActivity);
            });
            if (e.Error == null)
            {
                var client = e.Result;
                if (client == null)
                {
                    if (LoginComplete != null)
                    {
                        LoginComplete(this, new LoginCompleteArgs(false, null));
                    }
                }
                else
                {
                    if (LoginComplete != null)
                    {
                        LoginComplete(this, new LoginCompleteArgs(true, client));
                    }
                }
            }
            else
            {
                if (LoginComplete != null)
                {
                    LoginComplete(this, new LoginCompleteArgs(e.Error));
                }
            }
        }

        /// <summary>
        /// Builds the upload from the application's cached ServerApps, not from a fresh service
        /// call. Only entries that RefreshInstallationStatus marks installed are sent, each with
        /// the version code and name read from the package manager. The upload is started without a
        /// completion handler, so its outcome is never reported.
        /// </summary>
        public void SaveDeviceApplications()
        {
            // The cast requires the Application object to be a MyApplication, or it throws
            // InvalidCastException.
            var ctx = (MyApplication)_currentActivity.ApplicationContext;
            var apps = ctx.ServerApps;
            var installed = new List<CalveVan.Droid.DB.DeviceApplicationInfo>();
            Utilities.ClearCache();
            apps = Utilities.RefreshInstallationStatus(_currentActivity, apps);
            foreach (var app in apps)
            {
                if (app.IsInstalled)
                {
                    var DeviceApp = new CalveVan.Droid.DB.DeviceApplicationInfo();
                    DeviceApp.ServerApplicationID = app.ApplicationID;
                    var info = _currentActivity.ApplicationContext.PackageManager.GetPackageInfo(app.ApplicationName, PackageInfoFlags.MetaData);
                    DeviceApp.VersionCode = info.VersionCode;
                    DeviceApp.VersionString = info.VersionName;
                    installed.Add(DeviceApp);
                }
            }
            var server = Utilities.GetServiceClient();
            // The device's AndroidID identifies which device's installed list this array replaces
            // on the service side.
            server.SaveApplicationsAsync(Utilities.GetDeviceInfo(_currentActivity).AndroidID, installed.ToArray());
        }


    }
}
