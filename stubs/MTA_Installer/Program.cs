// Stand-in for the CalveVan web service MTA_Installer.svc: answers the SOAP 1.1 operations that the
// installer's proxy (CalveVan.Droid.DB.MTA_Installer) sends, from a small XML data file, and serves the
// files in the "files" folder beside that data file (stand-in APKs, images) for GET.
// Each call is printed with its arguments and its answer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace MTA_Installer
{
    public class Server
    {
        static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        static readonly XNamespace Ns = "http://tempuri.org/";
        readonly XElement data;
        readonly string files;
        readonly TextWriter log;
        readonly HttpListener listener = new HttpListener();

        /// <summary>
        /// What each device (by android id) sent with SaveApplications and CreateDeviceLog.
        /// </summary>
        public readonly Dictionary<string, List<string>> DeviceRecords = new Dictionary<string, List<string>>();

        public Server(string dataFile, int port, TextWriter log)
        {
            data = XElement.Load(dataFile);
            files = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(dataFile)), "files");
            this.log = log;
            listener.Prefixes.Add("http://+:" + port + "/");
        }

        static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 8089;
            var dataFile = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.xml");
            new Server(dataFile, port, Console.Out).Start();
            Console.WriteLine("MTA_Installer stand-in on port " + port + ", data " + dataFile);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var context = listener.GetContext();
                        ThreadPool.QueueUserWorkItem(_ => Handle(context));
                    }
                }
                catch (Exception)
                {
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop() => listener.Close();

        void Print(string text)
        {
            lock (log)
                log.WriteLine(text);
        }

        void Handle(HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                byte[] body;
                if (context.Request.HttpMethod == "GET")
                {
                    var file = Path.Combine(files, Path.GetFileName(context.Request.Url.AbsolutePath));
                    var found = File.Exists(file);
                    Print("GET " + context.Request.Url + (found ? "" : " -> not found"));
                    response.StatusCode = found ? 200 : 404;
                    body = found ? File.ReadAllBytes(file) : new byte[0];
                }
                else
                {
                    var call = XElement.Load(context.Request.InputStream).Element(Soap + "Body").Elements().First();
                    var operation = call.Name.LocalName;
                    var result = Answer(operation, call.Elements().ToDictionary(e => e.Name.LocalName));
                    Print(operation + "(" + string.Join(", ", call.Elements().Select(Text)) + ") -> " + (result == null ? "nil" : Text(result)));
                    var envelope = new XElement(Soap + "Envelope", new XElement(Soap + "Body", new XElement(Ns + operation + "Response", result)));
                    response.ContentType = "text/xml; charset=utf-8";
                    body = Encoding.UTF8.GetBytes(envelope.ToString(SaveOptions.DisableFormatting));
                }
                response.ContentLength64 = body.Length;
                response.OutputStream.Write(body, 0, body.Length);
            }
            catch (Exception e)
            {
                Print("error: " + e.Message);
                // Answers 500 without a soap:Fault element, which a SOAP 1.1 service puts in the
                // envelope it sends with a 500.
                response.StatusCode = 500;
            }
            finally
            {
                response.Close();
            }
        }

        /// <summary>
        /// name=value, with the members of a structure in braces.
        /// </summary>
        static string Text(XElement e) =>
            e.Name.LocalName + "=" + (e.HasElements ? "{" + string.Join(", ", e.Elements().Select(Text)) + "}" : e.Value);

        XElement Client(string clientNo, string securityCode) =>
            data.Elements("Client").FirstOrDefault(c => (string)c.Attribute("ClientNo") == clientNo && (string)c.Attribute("SecurityCode") == securityCode);

        static XElement Result(string operation, object content) => new XElement(Ns + operation + "Result", content);

        static XElement ClientResult(string operation, XElement client) =>
            client == null ? null : Result(operation, client.Attributes().Select(a => new XElement(Ns + a.Name.LocalName, a.Value)));

        XElement Answer(string operation, Dictionary<string, XElement> args)
        {
            string Arg(string name) => args[name].Value;
            switch (operation)
            {
                case "GetClientByUsernamePassword":
                    return ClientResult(operation, Client(Arg("clientNo"), Arg("securityCode")));
                case "GetClientByInstallKey":
                    return ClientResult(operation, data.Elements("Client").FirstOrDefault(c => c.Elements("Preference").Any(p =>
                        (string)p.Attribute("Category") == Arg("category") && (string)p.Attribute("Key") == Arg("appKey") && (string)p.Attribute("Value") == Arg("installKey"))));
                case "GetClientApps":
                    var clientNo = Client(Arg("clientNo"), Arg("securityCode"))?.Attribute("ClientNo").Value;
                    return Result(operation, data.Elements("Application")
                        .Where(a => ((string)a.Attribute("Clients")).Split(' ').Contains(clientNo))
                        .Select(a => new XElement(Ns + "ServerApplicationInfo", a.Attributes()
                            .Where(f => f.Name != "Mandatory" && f.Name != "Clients").Select(f => new XElement(Ns + f.Name.LocalName, f.Value)))));
                case "GetClientPreferences":
                    return Result(operation, Client(Arg("clientNo"), Arg("securityCode"))?.Elements("Preference")
                        .Where(p => (string)p.Attribute("Category") == Arg("category"))
                        .Select(p => new XElement(Ns + "ClientPreferenceInfo", new XElement(Ns + "PreferenceKey", (string)p.Attribute("Key")), new XElement(Ns + "PreferenceValue", (string)p.Attribute("Value")))));
                case "CheckForUpdate":
                    var app = data.Elements("Application").FirstOrDefault(a => (string)a.Attribute("ApplicationName") == Arg("appName"));
                    var versionCode = int.Parse(Arg("versionCode"));
                    var serverCode = (int?)app?.Attribute("VersionCode") ?? versionCode;
                    var upgradeable = versionCode > serverCode ? "MandatoryDowngrade"
                        : versionCode == serverCode ? "None"
                        : (bool)app.Attribute("Mandatory") ? "MandatoryUpgrade" : "UpgradeAvailable";
                    return Result(operation, new[] { new XElement(Ns + "Upgradeable", upgradeable) }.Concat(
                        new[] { "ApplicationName", "ApplicationTitle", "HostedUrl", "FileName" }.Select(n => new XElement(Ns + n, (string)app?.Attribute(n)))));
                case "SaveApplications":
                case "CreateDeviceLog":
                    lock (DeviceRecords)
                    {
                        if (!DeviceRecords.ContainsKey(Arg("androidId")))
                            DeviceRecords[Arg("androidId")] = new List<string>();
                        DeviceRecords[Arg("androidId")].Add(operation + " " + string.Join(", ", args.Values.Skip(1).Select(Text)));
                    }
                    return null;
                default:
                    throw new NotSupportedException(operation);
            }
        }
    }
}
