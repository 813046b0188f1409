/*
 * Asks a web service whether an Android package needs a different version and shows the matching
 * dialog. Each constructor stores the activity and a completion callback, reads the package's
 * VersionCode from the package manager and starts CheckForUpdate at once, so creating the object
 * starts the check. CheckForUpdate shows a progress dialog, awaits FetchUpdate for the server's
 * verdict and dismisses the progress dialog. It then shows an upgrade, mandatory upgrade or
 * mandatory downgrade dialog, whose button passes the response's hosted file to
 * ServerApplicationsController.InstallFromHostedUrl. The progress field is shared between showing
 * and dismissing, and completeAction receives false when no install is offered, the user cancels
 * or the check throws.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using CalveVan.Droid.DB;
namespace CalveVan.Droid
{
    public class UpdateCheck
    {
        /// <summary>
        /// Activity that hosts every dialog and runs all UI work through RunOnUiThread; each
        /// constructor sets it first because CheckForUpdate uses it immediately.
        /// </summary>
        private Activity a;
        /// <summary>
        /// Set by showProgress and closed by dismiss or dismissOnError, so those two need
        /// showProgress to have run first or this is still null.
        /// </summary>
        private Android.App.ProgressDialog progress;

        private void showProgress()
        {
            // The last two arguments make it indeterminate and cancelable, so the user can close
            // it with back while the server call is pending.
            progress = Android.App.ProgressDialog.Show(a, "Please Wait...", "Checking for updates..", true, true);

        }
        private void dismissOnError() {
            progress.Dismiss();

        }
        private void dismiss() {
            progress.Dismiss();
        }
        /// <summary>
        /// Receives false when the check ends with no install offered, when the user cancels an
        /// optional upgrade, or when the check throws. Constructors without an action store a
        /// no-op, so Invoke always has a target.
        /// </summary>
        System.Action<bool> completeAction;

        /// <summary>
        /// Checks a named package instead of the caller's own; GetPackageInfo throws if that
        /// package is not installed, before any check starts.
        /// </summary>
        public UpdateCheck(Activity _a, LoginCredentials credentials, string application)
        {
            a = _a;
            completeAction = (result) => { };
            //get versioninformation
            //create a call to get verion codes
            var info = a.PackageManager.GetPackageInfo(application, Android.Content.PM.PackageInfoFlags.MetaData);
            // Not awaited: CheckForUpdate is async void, so the constructor returns while the
            // check is still running.
            CheckForUpdate(credentials,application, info.VersionCode);

             
        }

        /// <summary>
        /// Checks this application's own package, with a no-op completion callback.
        /// </summary>
        public UpdateCheck(Activity _a, LoginCredentials credentials) {
            a = _a;
            completeAction = (result) => { };
            //get versioninformation
            //create a call to get verion codes
            var packageName = a.ApplicationInfo.PackageName;
            var info = a.PackageManager.GetPackageInfo(packageName, Android.Content.PM.PackageInfoFlags.MetaData);
            CheckForUpdate(credentials, packageName, info.VersionCode);
        }

        /// <summary>
        /// Checks this application's own package, like the two-argument constructor, but reports
        /// the outcome to _action.
        /// </summary>
        public UpdateCheck(Activity _a, LoginCredentials credentials, System.Action<bool> _action)
        {
            a = _a;
            completeAction = _action;
            //get versioninformation
            //create a call to get verion codes
            var package = a.ApplicationInfo.PackageName;
            var info = a.PackageManager.GetPackageInfo(package, Android.Content.PM.PackageInfoFlags.MetaData);
            CheckForUpdate(credentials, package, info.VersionCode);
        }

        /// <summary>
        /// Returns the server's verdict for this client, package and version, or null if building
        /// the client or the call throws. The service call is synchronous, so the returned task is
        /// already complete when the caller awaits it.
        /// </summary>
        public async Task<UpdateCheckResponse> FetchUpdate(int ClientNo, string appname, int versioncode)
        {
            UpdateCheckResponse response = null;
      
            try
            {
                var server = Utilities.GetServiceClient();
                // 10000 ms, the same value GetServiceClient already sets.
                server.Timeout = 10000;
                response =  server.CheckForUpdate(ClientNo, appname, versioncode);
            }
            catch (Exception)
            {
            }
            return response;
        }
        /// <summary>
        /// async void, so callers cannot await it or catch its errors; every outcome reaches them
        /// only through completeAction or the dialogs it shows.
        /// </summary>
        public async void CheckForUpdate(LoginCredentials credentials,string appname, int versioncode)
        {
            // Posted to the UI thread because the progress dialog has to be created there; the
            // dismiss calls below use the same route.
            a.RunOnUiThread(showProgress);


            try
            {


              
                // A null response makes the later read of Upgradeable throw, and the catch below
                // handles that.
                var response = await FetchUpdate(credentials.ClientNo, appname,
                                                 versioncode);
                 // The progress dialog closes as soon as the server answers, before any choice
                 // dialog is built.
                 a.RunOnUiThread(dismiss);
                // One controller serves whichever dialog is shown; InstallFromHostedUrl receives
                // the response's name, title, hosted URL and file name.
                var controller = new ServerApplicationsController(a);
                 // Upgradeable selects the dialog. The optional upgrade offers Upgrade and Cancel,
                 // the two mandatory cases offer one button only, and any other value reports
                 // false without a dialog.
                 switch (response.Upgradeable)
                    {
                        case UpgradeAvailable.UpgradeAvailable:
                            a.RunOnUiThread(() =>
                                                {
                                                    var dialog = Utilities.CreateDialog(a,
                                                                           "Upgrade Available",
                                                                           "");
                                                    dialog.SetIcon(Android.Resource.
                                                                     Drawable.
                                                                     IcDialogAlert);
                                                    dialog.SetMessage(
                                                            "Would you like to upgrade? This application will exit when the update is complete.");
                                                    // The install starts only when the user taps
                                                    // Upgrade; completeAction is not called on this
                                                    // path.
                                                    dialog.SetButton("Upgrade", (_object, ee) =>
                                                                              controller.InstallFromHostedUrl(
                                                                                  response.ApplicationName, response.ApplicationTitle, response.HostedUrl, response.FileName));
                                                    // Cancel is the only dialog button that calls
                                                    // completeAction.
                                                    dialog.SetButton2("Cancel", (@object, eee) =>
                                                                                  {
                                                                                      completeAction.Invoke(false);
                                                                                  });
                                                    dialog.Show();

                                                });
                            break;
                        // There is no Cancel button here. The three-argument CreateDialog makes
                        // the dialog non-cancelable, so neither back nor an outside tap closes it.
                        case UpgradeAvailable.MandatoryUpgrade:
                            a.RunOnUiThread(() =>
                                                {
                                                    var dialog = Utilities.CreateDialog(a,
                                                                              "CalveVan",
                                                                              "");
                                                    dialog.SetIcon(Android.Resource.
                                                                     Drawable.
                                                                     IcDialogAlert);
                                                    dialog.SetMessage(
                                                            "Mandatory Upgrade.  This application will exit when the update is complete.");
                                                    dialog.SetButton("Upgrade",(_object,ee) =>
                                                                              controller.InstallFromHostedUrl(
                                                                                  response.ApplicationName, response.ApplicationTitle, response.HostedUrl, response.FileName));
                                                    dialog.Show();
                                                });
                            break;
                        // Same flow and the same install call as the mandatory upgrade; only the
                        // texts and the button label differ.
                        case UpgradeAvailable.MandatoryDowngrade:
                            a.RunOnUiThread(() =>
                                                {
                                                    var dialog = Utilities.CreateDialog(a,
                                                                              "CalveVan",
                                                                              "");
                                                    dialog.SetIcon(Android.Resource.
                                                                     Drawable.
                                                                     IcDialogAlert);
                                                    dialog.SetMessage(
                                                            "Mandatory Downgrade. This application will exit when the update is complete.");
                                                    dialog.SetButton("Downgrade",
                                                        (_object, ee) =>
                                                        controller.InstallFromHostedUrl(response.ApplicationName,
                                                            response.ApplicationTitle, response.HostedUrl, response.FileName));
                                                    dialog.Show();
                                                });
                            break;


                        default:
                            // Any other Upgradeable value ends the check here, with no dialog.
                            completeAction.Invoke(false);
                            break;
                    }
              
            }
            catch (Exception)
            {
                // Handles a failure anywhere in the try, including dialog setup: it closes the
                // progress dialog, then reports false.
                a.RunOnUiThread(dismissOnError);
                completeAction.Invoke(false);
            }

        }

        /// <summary>
        /// Handler for a CheckForUpdateCompleted event. It reads e.Result only when e.Error is null
        /// and shows the same three dialogs, but its Cancel button does nothing and it never calls
        /// completeAction.
        /// </summary>
        private void server_CheckForUpdateCompleted(object sender, CheckForUpdateCompletedEventArgs e)
        {
            // Closed before the result is inspected, so the progress dialog also goes away when
            // e.Error is set.
            a.RunOnUiThread(() => progress.Dismiss());
            var controller = new ServerApplicationsController(a);
            if (e.Error == null)
            {
                var response = e.Result;
                switch (response.Upgradeable)
                {
                    case UpgradeAvailable.UpgradeAvailable:
                        a.RunOnUiThread(() =>
                                            {
                                                var dialog = Utilities.CreateDialog(a, "Upgrade Available", "");
                                                dialog.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                                                dialog.SetMessage(
                                                    "Would you like to upgrade? This application will exit when the update is complete.");
                                                dialog.SetButton("Upgrade", (_object, ee) =>
                                                                          controller.InstallFromHostedUrl(
                                                                              response.ApplicationName, response.ApplicationTitle, response.HostedUrl, response.FileName));
                                                dialog.SetButton2("Cancel", (@object, eee) => { });
                                                dialog.Show();
                                            });
                        break;
                    case UpgradeAvailable.MandatoryUpgrade:
                        a.RunOnUiThread(() =>
                                            {
                                                var dialog = Utilities.CreateDialog(a, "CalveVan", "");
                                                dialog.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                                                dialog.SetMessage(
                                                    "Mandatory Upgrade.  This application will exit when the update is complete.");
                                                dialog.SetButton("Upgrade", (_object, ee) =>
                                                                          controller.InstallFromHostedUrl(
                                                                              response.ApplicationName, response.ApplicationTitle, response.HostedUrl, response.FileName));
                                                dialog.Show();
                                            });
                        break;
                    case UpgradeAvailable.MandatoryDowngrade:
                        a.RunOnUiThread(() =>
                                            {
                                                var dialog = Utilities.CreateDialog(a, "CalveVan", "");
                                                dialog.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                                                dialog.SetMessage(
                                                    "Mandatory Downgrade. This application will exit when the update is complete.");
                                                dialog.SetButton("Downgrade", (_object, ee) =>
                                                                          controller.InstallFromHostedUrl(
                                                                              response.ApplicationName, response.ApplicationTitle, response.HostedUrl, response.FileName));
                                                dialog.Show();
                                            });
                        break;
                    // Other Upgradeable values show nothing.
                    default:
                        break;
                }
            }
        }
    }
}
