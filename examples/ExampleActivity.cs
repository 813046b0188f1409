using System.Linq;
using Android.App;
using Android.OS;

namespace CalveVan.Droid.Example
{
    /// <summary>
    /// How another CalveVan app uses the library: it reads the credentials that the installer saved,
    /// checks the server for an update of itself, then fetches the client's MTW preferences.
    /// </summary>
    [Activity(Label = "CalveVan Example", MainLauncher = true)]
    public class ExampleActivity : MyActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            var credentials = Utilities.GetCurrentCredentialsFromPackage(this, "com.CalveVan.Droid.Installer");
            new UpdateCheck(this, credentials, upgraded =>
            {
                var controller = new ServerApplicationsController(this);
                controller.GetClientPreferencesComplete += (source, e) =>
                {
                    var message = e.Success
                        ? string.Join(", ", e.Preferences.Select(p => p.PreferenceKey + " = " + p.PreferenceValue))
                        : "Unable to fetch the preferences.";
                    var dialog = Utilities.CreateDialog(this, "Preferences of client " + credentials.ClientNo, message);
                    dialog.SetButton("OK", (s, ee) => { });
                    dialog.Show();
                };
                controller.GetClientPreferences(credentials, "MTW");
            });
        }
    }
}
