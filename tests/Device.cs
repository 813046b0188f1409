/*
 * Builds a per-test temporary folder holding a server data file with two clients and four
 * applications, starts an in-process server on a loopback port, and runs apps through a separate
 * mono process. Run sets that process's http_proxy to the server's port, so its HTTP requests
 * reach the server. Typical order: construct (which starts the server), optionally write APKs,
 * call Run, read the output with LastScreen, then Dispose to stop the server and delete the
 * folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Linq;

namespace CalveVan.Tests
{
    /// <summary>
    /// A device folder and a server stand-in with this test's data, in this process, on a free loopback
    /// port. Run starts an app on the device stand-in in its own process, as a user starts it, types the
    /// commands and returns all that the device printed.
    /// </summary>
    sealed class Device : IDisposable
    {
        static readonly string Base = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/') + "/";
        /// <summary>
        /// Root is four directory levels above the test binaries' folder.
        /// </summary>
        static readonly string Root = Path.GetFullPath(Base + "../../../..");
        /// <summary>
        /// Bin is what follows Root/tests in Base, for example "/bin/Debug/" when Base is
        /// Root/tests/bin/Debug/; the same tail is reused under the other projects' folders below.
        /// </summary>
        static readonly string Bin = Base.Substring(Path.Combine(Root, "tests").Length);
        public static readonly string Installer = Root + "/CalveVan.Droid.Installer" + Bin + "CalveVan.Droid.Installer.dll";
        public static readonly string Example = Root + "/examples" + Bin + "CalveVan.Droid.Example.dll";

        /// <summary>
        /// A fresh GUID per instance keeps each test's server and device files apart.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "calvevan-test-" + Guid.NewGuid().ToString("N"));
        public readonly MTA_Installer.Server Server;
        public readonly StringWriter ServerLog = new StringWriter();
        readonly int Port = FreePort();

        /// <summary>
        /// Client 1001 has three applications in two categories, first seen: Field (Tracker v3 hosted,
        /// Timesheets v2 hosted), Tools (Maps from Google Play). Client 1002 has none.
        /// </summary>
        public Device(int installerVersion = 1, bool mandatory = false, string trackerFileName = "com.test.Tracker.apk", string trackerUrl = null, string pingTime = "30")
        {
            // The files folder must exist before Apk writes into it.
            Directory.CreateDirectory(Path.Combine(folder, "server", "files"));
            // Only the installer's version and mandatory flag, Tracker's file name and URL, and
            // the ping time vary; the installer row lists no clients.
            File.WriteAllText(Path.Combine(folder, "server", "data.xml"), $@"<Data>
  <Client ClientNo=""1001"" SecurityCode=""pw1001"">
    <Preference Category=""MTI"" Key=""INSTALLKEY"" Value=""KEY-1001"" />
    <Preference Category=""MTW"" Key=""MTW_GPSPINGTIME"" Value=""{pingTime}"" />
    <Preference Category=""MTW"" Key=""MTW_GPSMINDISTANCE"" Value=""15"" />
    <Preference Category=""MTW"" Key=""MTW_DEPOT"" Value=""East"" />
    <Preference Category=""MTX"" Key=""MTX_OTHER"" Value=""no"" />
  </Client>
  <Client ClientNo=""1002"" SecurityCode=""pw1002"" />
  {App(1, "com.test.Tracker", "Field", "HostedUrl", 3, false, "1001", trackerFileName, trackerUrl)}
  {App(2, "com.test.Maps", "Tools", "GooglePlay", 1, false, "1001")}
  {App(3, "com.test.Timesheets", "Field", "HostedUrl", 2, false, "1001")}
  {App(4, "com.CalveVan.Droid.Installer", "CalveVan", "HostedUrl", installerVersion, mandatory, "")}
</Data>");
            Server = new MTA_Installer.Server(Path.Combine(folder, "server", "data.xml"), Port, ServerLog);
            Server.Start();
        }

        /// <summary>
        /// The title is the last package segment plus " App", so com.test.Tracker becomes "Tracker
        /// App". The ?? operator calls Apk only when no hostedUrl is given, and writing that file
        /// is a side effect of building the row.
        /// </summary>
        string App(int id, string name, string category, string from, int version, bool mandatory, string clients, string fileName = null, string hostedUrl = null) =>
            $@"<Application ApplicationID=""{id}"" ApplicationName=""{name}"" ApplicationTitle=""{name.Split('.').Last()} App"" VersionCode=""{version}""
                 VersionString=""{version}.0"" Category=""{category}"" InstallFrom=""{from}"" HostedUrl=""{hostedUrl ?? "http://ws.calvevan.example/files/" + Path.GetFileName(Apk(name, version))}""
                 FileName=""{fileName ?? name + ".apk"}"" Mandatory=""{mandatory.ToString().ToLower()}"" Clients=""{clients}"" />";

        /// <summary>
        /// Writes a stand-in APK of that package and version into the server's files; returns its path.
        /// </summary>
        public string Apk(string package, int version)
        {
            // For example, com.test.Maps at version 1 becomes com.test.Maps-1.apk.
            var file = Path.Combine(folder, "server", "files", package + "-" + version + ".apk");
            File.WriteAllText(file, $@"<manifest xmlns:android=""http://schemas.android.com/apk/res/android"" package=""{package}"" android:versionCode=""{version}"" android:versionName=""{version}.0"" />");
            return file;
        }

        static int FreePort()
        {
            // Port 0 makes the OS pick an unused port. The listener is then stopped so the server
            // can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public string Run(string app, params string[] commands)
        {
            var start = new ProcessStartInfo("mono", $"\"{Root}/stubs/Android{Bin}Android.exe\" --device \"{folder}/device\" \"{app}\"")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            start.EnvironmentVariables["http_proxy"] = "http://127.0.0.1:" + Port;
            using (var device = Process.Start(start))
            {
                // All commands go in at once, one per line. Closing stdin marks the end of input
                // for the app.
                device.StandardInput.Write(string.Join("\n", commands) + "\n");
                device.StandardInput.Close();
                // Reading all output before WaitForExit keeps the child from blocking on a full
                // output pipe.
                var output = device.StandardOutput.ReadToEnd();
                device.WaitForExit();
                return output;
            }
        }

        /// <summary>
        /// What the last "screen" command printed.
        /// </summary>
        public static string LastScreen(string output)
        {
            // 9 is the length of "> screen\n", so the text starts just after the last screen
            // command.
            var screen = output.Substring(output.LastIndexOf("> screen\n") + 9);
            // Appending "\n> " guarantees a match, so the text stops at the next prompt or at the
            // end of the output.
            return screen.Substring(0, (screen + "\n> ").IndexOf("\n> "));
        }

        public void Dispose()
        {
            // The server is stopped before its data folder is deleted.
            Server.Stop();
            Directory.Delete(folder, true);
        }
    }
}
