using Xunit;

namespace CalveVan.Tests
{
    /// <summary>
    /// What the user is told when a job can't go on.
    /// </summary>
    public class ErrorTests
    {
        [Fact]
        public void WrongOrEmptyLoginFails()
        {
            using (var device = new Device())
            {
                var output = device.Run(Device.Installer, "type txtUsername 1001", "type txtPassword wrong", "click btnLogin", "wait Login Failed",
                    "press OK", "type txtUsername", "type txtPassword", "click btnLogin", "wait Login Failed");
                // Splitting on the whole dialog line gives one more piece than there are matches,
                // so Length - 1 counts the dialogs: one for the wrong password, one for the
                // attempt with nothing typed.
                Assert.Equal(2, output.Split(new[] { "dialog shown: Dialog \"Login Failed\": Login Failed. Please Try Again. [OK]" }, 0).Length - 1);
                Assert.DoesNotContain("activity opened: ApplicationList", output);
            }
        }

        [Fact]
        public void ServerDown()
        {
            using (var device = new Device())
            {
                // Closing the listener first makes every SOAP call from the installer and the
                // library fail.
                device.Server.Stop();
                var output = device.Run(Device.Installer, "type txtUsername 1001", "type txtPassword pw1001", "click btnLogin", "wait Login Failed");
                Assert.Contains("Dialog \"Login Failed\": Unable to communicate with the server. [OK]", output);
                output = device.Run(Device.Example, "wait Preferences of client");
                Assert.Contains("Dialog \"Preferences of client 0\": Unable to fetch the preferences. [OK]", output);
            }
        }

        [Fact]
        public void NoApplicationsAssigned()
        {
            using (var device = new Device())
            {
                // Relies on no Application in the server data listing 1002 in its Clients, so
                // GetClientApps returns an empty result.
                var output = device.Run(Device.Installer, "type txtUsername 1002", "type txtPassword pw1002", "click btnLogin", "wait Contact Support");
                Assert.Contains("Dialog \"Contact Support\": No applications are currently assigned to your account.  Please contact CalveVan Support. [OK]", output);
                Assert.DoesNotContain("activity opened: ApplicationList", output);
            }
        }

        [Theory]
        [InlineData("../Tracker.apk")]
        [InlineData("")]
        public void HostedFileNameOutsideTheDownloadFolder(string fileName)
        {
            using (var device = new Device(trackerFileName: fileName))
            {
                var output = device.Run(Device.Installer, InstallerTests.Then("click btnInstall 1", "wait Invalid file name"));
                Assert.Contains("Dialog \"CalveVan\": Invalid file name: " + fileName + " [OK]", output);
                // Both names, one leading out of the folder and one empty, must be refused before
                // any download: the server may log no GET.
                Assert.DoesNotContain("GET ", device.ServerLog.ToString());
                Assert.DoesNotContain("package installed: com.test.Tracker", output);
            }
        }

        [Fact]
        public void MandatoryUpgradeOrDowngradeOffersNoCancel()
        {
            // With the server at version 2 and Mandatory set, CheckForUpdate answers
            // MandatoryUpgrade, and the trailing \n in the check proves Upgrade is the only
            // button.
            using (var device = new Device(installerVersion: 2, mandatory: true))
            {
                var output = device.Run(Device.Installer, "wait Mandatory Upgrade", "press Upgrade", "wait no app running");
                Assert.Contains("Dialog \"CalveVan\": Mandatory Upgrade.  This application will exit when the update is complete. [Upgrade]\n", output);
                Assert.Contains("package installed: com.CalveVan.Droid.Installer 2.0 (2)\napp ended", output);
            }
            // Version 0 is below the running installer's code, so CheckForUpdate takes its
            // versionCode > serverCode branch, MandatoryDowngrade, without reading Mandatory.
            using (var device = new Device(installerVersion: 0))
            {
                var output = device.Run(Device.Installer, "wait Mandatory Downgrade");
                Assert.Contains("Dialog \"CalveVan\": Mandatory Downgrade. This application will exit when the update is complete. [Downgrade]\n", output);
            }
        }
    }
}
