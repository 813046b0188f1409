/*
 * Launcher activity that logs a client in and then opens the application list. OnCreate starts an
 * update check with credentials of -1 and an empty string, finds the inputs and shows the device's
 * Android ID. A login click creates a controller and signs in either by install key or by numeric
 * username and password. The completion handler saves the credentials and asks a second controller
 * for the client's applications. When that list arrives, it is stored on MyApplication and saved
 * for the device, and ApplicationList opens unless the list is empty. The credentials field
 * carries state from the click to its completion handler.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Content.PM;
using CalveVan.Droid.DB;
using System.ServiceModel;

namespace CalveVan.Droid.Installer
{
    /// <summary>
    /// ConfigurationChanges=Orientation stops Android from recreating the activity on rotation, so
    /// the typed fields and the credentials field survive it.
    /// </summary>
    [Activity(Label = "CalveVan Installer", MainLauncher = true, Icon = "@drawable/Logo",Theme="@android:style/Theme.Holo.Light",
        ConfigurationChanges=ConfigChanges.Orientation)]
    public class Login : MyActivity
    {
        #region Member Variables
        EditText txtUsername;
        EditText txtPassword;
        EditText txtInstallKey;
        LoginCredentials credentials = null;
        #endregion
        /// <summary>
        /// Gets or sets the Username text box data
        /// </summary>
        /// <value>The Username from the txtUsername EditText.</value>
        int Username
        {
            // Non-numeric input parses as 0, for example "12a" gives 0.
            get
            {
                int iUsername = 0;
                int.TryParse(txtUsername.Text, out iUsername);
                 return iUsername;
            }
            set { txtUsername.Text = value.ToString();  }
        }
        /// <summary>
        /// Gets or sets the Password text box data
        /// </summary>
        /// <value>The Password from the txtPassword EditText.</value>
        string Password
        {
            get { return txtPassword.Text; }
            set { txtPassword.Text = value; }
        }

        /// <summary>
        /// Actions on load of the activity
        /// </summary>
        /// <param name="bundle">Bundle of saved data</param>
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.Main);

            //always check for an update
            new UpdateCheck(this,new LoginCredentials( -1,""));

            Button btnLogin = FindViewById<Button>(Resource.Id.btnLogin);

            txtUsername = FindViewById<EditText>(Resource.Id.txtUsername);
            txtPassword = FindViewById<EditText>(Resource.Id.txtPassword);
            txtInstallKey = FindViewById<EditText>(Resource.Id.txtInstallKey);
            TextView txtDeviceID = FindViewById<TextView>(Resource.Id.txtDeviceID);
            // Any failure reading the Android ID leaves the label as the layout defines it.
            try
            {
                txtDeviceID.Text = "Device ID: " +  Android.Provider.Settings.Secure.GetString(this.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
            }
            catch (Exception)
            {

            }

            btnLogin.Click += btnLogin_Click;
        }

        /// <summary>
        /// Actions on click of the login button
        /// </summary>
        /// <param name="sender">Login Button</param>
        /// <param name="e">Clicked Event Arguments</param>
        void btnLogin_Click(object sender, EventArgs e)
        {
            // Each click creates its own controller and subscribes to it, so a completion event
            // reaches only the handler for that click.
            ServerApplicationsController controller = new ServerApplicationsController(this);

            string iKey = txtInstallKey.Text;
            controller.LoginComplete += btnLogin_ClickComplete;

            // Any text in the install-key box, even a single space, takes priority over username
            // and password.
            if (iKey.Length > 0)
            {
                credentials = null;
                controller.GetClientByInstallKey("MTI", "INSTALLKEY", iKey);
            }
            else
            {
                // Stored so that the completion handler reuses these credentials. The install-key
                // path clears them, so that the handler takes the returned client's.
                credentials = new LoginCredentials(Username, Password);

                // Only a FaultException thrown while the call is made is caught here, and it gets
                // the generic failure dialog.
                try
                {
                    controller.GetClientByUsernamePassword(credentials);
                }
                catch (FaultException)
                {
                    AlertDialog alert = Utilities.CreateDialog(this, "Login Failed", "Login Failed. Please Try Again.");
                    alert.SetButton("OK", (s, ee) => { return; });
                    alert.Show();
                }
            }
        }

        //handle the event from the controller
        void btnLogin_ClickComplete(object source, LoginCompleteArgs e)
        {
            // On success, credentials is null only after an install-key login. In that case it is
            // built from the returned client's ClientNo and SecurityCode before being saved as
            // current.
            if (e.GetStatus())
            {
                if (credentials == null)
                    credentials = new LoginCredentials(e.GetClient().ClientNo, e.GetClient().SecurityCode);
                Utilities.SetCurrentCredentials(this, credentials);

                ServerApplicationsController controller = new ServerApplicationsController(this);
                controller.GetApplicationsComplete += controller_GetApplicationsComplete;
                controller.GetClientApplications(credentials);
            }
            else
            {
                AlertDialog alert = Utilities.CreateDialog(this, "Login Failed", "Login Failed. Please Try Again.");
                // The dialog text depends on the server exception message. "ConnectFailure" or
                // "(405)" gives "Unable to communicate with the server.", "Object reference not
                // set" shows the raw message, and anything else, or no exception, keeps "Login
                // Failed. Please Try Again."
                System.Exception x = e.GetServerException();
                if (x != null)
                {
                    if (x.Message.Contains("ConnectFailure") || x.Message.Contains("(405)"))
                    {
                        alert.SetMessage("Unable to communicate with the server.");
                    }
                    else if (x.Message.Contains("Object reference not set"))
                    {
                        alert.SetMessage(x.Message);
                    }
                }

                // The OK handler does nothing else, so pressing it only closes the dialog.
                alert.SetButton("OK", (s, ee) => { return; });
                alert.Show();
            }
        }

        void controller_GetApplicationsComplete(object source, GetServerApplicationsCompleteArgs e)
        {
            // On failure the method returns before app.ServerApps is assigned, so any earlier list
            // is kept.
            if (!e.GetStatus())
            {
                AlertDialog failed = Utilities.CreateDialog(this, "Login Failed", "Unable to communicate with the server.");
                failed.SetButton("OK", (s, ee) => { return; });
                failed.Show();
                return;
            }
            var app = (MyApplication)ApplicationContext;
            // The list is stored before SaveDeviceApplications runs and before ApplicationList
            // starts, because ApplicationList reads it from MyApplication.
            app.ServerApps = e.GetApplicationList();

            ServerApplicationsController controller = new ServerApplicationsController(this);
            controller.SaveDeviceApplications();
            // With no applications the user stays on the login screen with a support message, and
            // the list activity is not opened.
            if (app.ServerApps.Count == 0)
            {
                AlertDialog alert = Utilities.CreateDialog(this, "Contact Support", "No applications are currently assigned to your account.  Please contact CalveVan Support.");
                alert.SetButton("OK", (s, ee) => { return; });
                alert.Show();
                return;
            }

            var intent = new Intent(this, typeof(ApplicationList));
            StartActivity(intent);
        }
    }
}
