using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace CalveVan.Tests
{
    /// <summary>
    /// The installer's jobs, each driven from the installer's start as a user does.
    /// </summary>
    public class InstallerTests
    {
        /// <summary>
        /// Client 1001 with its password; the final wait holds the script until the application
        /// list is shown.
        /// </summary>
        internal static readonly string[] Login = { "type txtUsername 1001", "type txtPassword pw1001", "click btnLogin", "wait lstApplications" };

        internal static string[] Then(params string[] commands) => Login.Concat(commands).ToArray();

        [Fact]
        public void StartShowsTheDeviceIdAndOffersANewerInstaller()
        {
            using (var device = new Device())
            {
                var output = device.Run(Device.Installer, "wait Device ID", "screen");
                // The device id shows as 16 lowercase hex digits; with no newer installer on the
                // server no dialog appears.
                Assert.Matches("txtDeviceID TextView \"Device ID: [0-9a-f]{16}\"", Device.LastScreen(output));
                Assert.DoesNotContain("Dialog", Device.LastScreen(output));
            }
            // A higher, not mandatory version makes CheckForUpdate answer UpgradeAvailable, whose
            // dialog has Cancel; after Cancel the login screen is back.
            using (var device = new Device(installerVersion: 2))
            {
                var output = device.Run(Device.Installer, "wait Upgrade Available", "screen", "press Cancel", "screen");
                Assert.Contains("Dialog \"Upgrade Available\": Would you like to upgrade? This application will exit when the update is complete. [Upgrade] [Cancel]", output);
                Assert.DoesNotContain("Dialog", Device.LastScreen(output));
                Assert.Contains("btnLogin Button \"Login\"", Device.LastScreen(output));
            }
        }

        [Fact]
        public void LogInWithClientNumberAndPassword()
        {
            using (var device = new Device())
            {
                var output = device.Run(Device.Installer, Then("screen", "prefs com.CalveVan.Droid.Installer Credentials"));
                Assert.Contains("ClientNo = 1001 (string)\nSecurityCode = pw1001 (string)", output);
                // Keeps section headers and each row's two texts in screen order: the apps are
                // grouped under Field and Tools, none installed yet.
                var rows = Device.LastScreen(output).Split('\n').Where(l => l.Contains("txtApplicationListHeader") || l.Contains("Text")).Select(l => l.Trim());
                Assert.Equal(new[]
                {
                    "txtApplicationListHeader TextView \"Field\"",
                    "Text1 TextView \"Tracker App v3.0\"", "Text2 TextView \"Not Installed\"",
                    "Text1 TextView \"Timesheets App v2.0\"", "Text2 TextView \"Not Installed\"",
                    "txtApplicationListHeader TextView \"Tools\"",
                    "Text1 TextView \"Maps App v1.0\"", "Text2 TextView \"Not Installed\""
                }, rows);
            }
        }

        [Fact]
        public void LogInWithInstallKey()
        {
            using (var device = new Device())
            {
                var output = device.Run(Device.Installer, "type txtUsername 1001", "type txtPassword wrong", "click btnLogin", "wait Login Failed", "press OK",
                    "type txtInstallKey KEY-1001", "click btnLogin", "wait lstApplications", "prefs com.CalveVan.Droid.Installer Credentials");
                Assert.Contains("GetClientByInstallKey(category=MTI, appKey=INSTALLKEY, installKey=KEY-1001)", device.ServerLog.ToString());
                // The server matched KEY-1001 as client 1001's MTI/INSTALLKEY preference and
                // returned all the client's fields, so pw1001 is saved though "wrong" was typed.
                Assert.Contains("ClientNo = 1001 (string)\nSecurityCode = pw1001 (string)", output);
            }
        }

        [Fact]
        public void InstallFromHostedUrl()
        {
            using (var device = new Device())
            {
                var output = device.Run(Device.Installer, Then("click btnInstall 1", "wait Installation is complete", "press Ok", "wait Up To Date", "screen"));
                Assert.Contains("package installed: com.test.Tracker 3.0 (3)", output);
                Assert.Contains("Text2 TextView \"Up To Date. Installed Version: 3.0\"", Device.LastScreen(output));
                // Single proves one android id sent both records; Answer drops each call's first
                // argument, the android id, from the record text.
                var records = device.Server.DeviceRecords.Single().Value;
                Assert.Contains("CreateDeviceLog log={Subject=InstallFromHostedUrl, Description=Successfully installed com.test.Tracker, LogType=Installation}", records);
                Assert.Contains("SaveApplications apps={DeviceApplicationInfo={ServerApplicationID=1, VersionCode=3, VersionString=3.0}}", records);
            }
            // A download that never arrives is cancelled; the next install still goes through.
            var silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            using (var device = new Device(trackerUrl: "http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port + "/Tracker.apk"))
            {
                var output = device.Run(Device.Installer, Then("click btnInstall 1", "wait Downloading Tracker App", "cancel", "click btnInstall 2", "wait Installation is complete"));
                Assert.Contains("package installed: com.test.Timesheets 2.0 (2)", output);
            }
            silent.Stop();
        }

        [Fact]
        public void InstallFromGooglePlay()
        {
            using (var device = new Device())
            {
                // 4 names Maps, the fifth row counting headers (Field, Tracker, Timesheets, Tools,
                // Maps); it is opened as a store page by a VIEW intent, not downloaded.
                var output = device.Run(Device.Installer, Then("click btnInstall 4", "wait Installation is complete"));
                Assert.Contains("intent started: android.intent.action.VIEW market://details?id=com.test.Maps", output);
            }
        }

        [Fact]
        public void UpgradeAnInstalledApp()
        {
            using (var device = new Device())
            {
                // Tracker version 2 is installed before the installer starts, so its row offers
                // the upgrade to 3.
                var output = device.Run(Device.Installer, new[] { "install " + device.Apk("com.test.Tracker", 2) }.Concat(Then(
                    "screen", "click btnUpgradeApp 1", "wait Installation is complete", "press Ok", "wait Up To Date")).ToArray());
                // This row's text has no space after the colon, and the match is exact.
                Assert.Contains("Text2 TextView \"Upgrade Available. Installed Version:2.0\"", Device.LastScreen(output));
                Assert.Contains("package installed: com.test.Tracker 3.0 (3)", output);
            }
        }

        [Fact]
        public void RemoveAnInstalledApp()
        {
            using (var device = new Device())
            {
                var output = device.Run(Device.Installer, new[] { "install " + device.Apk("com.test.Tracker", 3) }.Concat(Then(
                    "click btnRemoveApp 1", "wait UnInstall is complete", "press Ok", "screen", "packages")).ToArray());
                Assert.Contains("package removed: com.test.Tracker", output);
                Assert.DoesNotContain("Up To Date", Device.LastScreen(output));
                // Only the text after the last "> packages" is that command's listing; earlier
                // output still names Tracker 3.0 from the install.
                Assert.DoesNotContain("com.test.Tracker 3.0", output.Substring(output.LastIndexOf("> packages")));
            }
        }

        [Fact]
        public void RunAnInstalledApp()
        {
            using (var device = new Device())
            {
                var output = device.Run(Device.Installer, new[] { "install " + device.Apk("com.test.Tracker", 3) }.Concat(Then("click btnRunApp 1")).ToArray());
                Assert.Contains("package launched: com.test.Tracker", output);
            }
        }

        [Fact]
        public void TheLibraryFetchesTheClientPreferences()
        {
            using (var device = new Device())
            {
                // Both runs share one device: the installer's login saves the credentials the
                // Example app's run then uses.
                device.Run(Device.Installer, Login);
                var output = device.Run(Device.Example, "wait Preferences of client", "prefs com.CalveVan.Droid.Example ClientPreferences");
                Assert.Contains("Dialog \"Preferences of client 1001\": MTW_GPSPINGTIME = 30, MTW_GPSMINDISTANCE = 15, MTW_DEPOT = East [OK]", output);
                Assert.Contains("MTW_GPSPINGTIME = 30 (int)\nMTW_GPSMINDISTANCE = 15 (int)\nMTW_DEPOT = East (string)", output);
            }
            // A ping time that is not a number makes the whole fetch be reported as failed.
            using (var device = new Device(pingTime: "thirty"))
            {
                device.Run(Device.Installer, Login);
                var output = device.Run(Device.Example, "wait Preferences of client");
                Assert.Contains("Dialog \"Preferences of client 1001\": Unable to fetch the preferences. [OK]", output);
            }
        }
    }
}
