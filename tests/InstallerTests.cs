using Xunit;

namespace CalveVan.Tests
{
    public class InstallerTests
    {
        static readonly string[] Login = { "type txtUsername 1001", "type txtPassword pw1001", "click btnLogin", "wait lstApplications" };

        [Fact]
        public void StartShowsTheDeviceIdAndOffersANewerInstaller()
        {
            using (var device = new Device())
            {
                var output = device.Run(Device.Installer, "wait Device ID", "screen");
                Assert.Matches("txtDeviceID TextView \"Device ID: [0-9a-f]{16}\"", Device.LastScreen(output));
                Assert.DoesNotContain("Dialog", Device.LastScreen(output));
            }
            using (var device = new Device(installerVersion: 2))
            {
                var output = device.Run(Device.Installer, "wait Upgrade Available", "screen", "press Cancel", "screen");
                Assert.Contains("Dialog \"Upgrade Available\": Would you like to upgrade? This application will exit when the update is complete. [Upgrade] [Cancel]", output);
                Assert.DoesNotContain("Dialog", Device.LastScreen(output));
                Assert.Contains("btnLogin Button \"Login\"", Device.LastScreen(output));
            }
        }
    }
}
