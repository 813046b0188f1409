// The web reference to MTA_Installer.svc: the SOAP 1.1 proxy (document/literal, wrapped) with the
// operations this library calls, and their data types.
using System;
using System.ComponentModel;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace CalveVan.Droid.DB
{
    /// <summary>
    /// Calls go through SoapHttpClientProtocol, which posts SOAP 1.1 requests over HTTP to the
    /// inherited Url property. This class never sets Url, so whoever creates the proxy has to set
    /// it.
    /// </summary>
    [WebServiceBinding(Name = "BasicHttpBinding_IMTA_Installer", Namespace = "http://tempuri.org/")]
    [DesignerCategory("code")]
    public class MTA_Installer : SoapHttpClientProtocol
    {
        /// <summary>
        /// Prefix of each SOAPAction value. Every SoapDocumentMethod below appends its operation
        /// name to it, as in Action + "GetClientApps".
        /// </summary>
        const string Action = "http://tempuri.org/IMTA_Installer/";

        /// <summary>
        /// Raised only from the callbacks that the three matching Async methods hand to Send. The
        /// ?. means that with no handler attached, the result is dropped.
        /// </summary>
        public event GetClientByUsernamePasswordCompletedEventHandler GetClientByUsernamePasswordCompleted;
        public event GetClientByInstallKeyCompletedEventHandler GetClientByInstallKeyCompleted;
        public event GetClientAppsCompletedEventHandler GetClientAppsCompleted;

        [SoapDocumentMethod(Action + "GetClientByUsernamePassword")]
        public ClientInfo GetClientByUsernamePassword(int clientNo, string securityCode, DeviceInfo device)
        {
            // Invoke finds the SoapDocumentMethod on this class by the name given and serializes
            // the arguments in order as the wrapped request. It returns the response values with
            // the return value first, so element 0 is cast to ClientInfo. A SOAP fault comes back
            // as a SoapException thrown from Invoke.
            return (ClientInfo)Invoke("GetClientByUsernamePassword", new object[] { clientNo, securityCode, device })[0];
        }

        public void GetClientByUsernamePasswordAsync(int clientNo, string securityCode, DeviceInfo device)
        {
            // The Async methods carry no SoapDocumentMethod of their own. InvokeAsync locates the
            // attributed synchronous method through the name string, so that string must match it
            // exactly. This returns at once, and errors reach the handler through the event
            // arguments instead of being thrown here.
            Send("GetClientByUsernamePassword", new object[] { clientNo, securityCode, device },
                e => GetClientByUsernamePasswordCompleted?.Invoke(this, new GetClientByUsernamePasswordCompletedEventArgs(e)));
        }

        [SoapDocumentMethod(Action + "GetClientByInstallKey")]
        public ClientInfo GetClientByInstallKey(string category, string appKey, string installKey)
        {
            return (ClientInfo)Invoke("GetClientByInstallKey", new object[] { category, appKey, installKey })[0];
        }

        public void GetClientByInstallKeyAsync(string category, string appKey, string installKey)
        {
            Send("GetClientByInstallKey", new object[] { category, appKey, installKey },
                e => GetClientByInstallKeyCompleted?.Invoke(this, new GetClientByInstallKeyCompletedEventArgs(e)));
        }

        [SoapDocumentMethod(Action + "GetClientApps")]
        public ServerApplicationInfo[] GetClientApps(int clientNo, string securityCode)
        {
            return (ServerApplicationInfo[])Invoke("GetClientApps", new object[] { clientNo, securityCode })[0];
        }

        public void GetClientAppsAsync(int clientNo, string securityCode)
        {
            Send("GetClientApps", new object[] { clientNo, securityCode },
                e => GetClientAppsCompleted?.Invoke(this, new GetClientAppsCompletedEventArgs(e)));
        }

        [SoapDocumentMethod(Action + "SaveApplications")]
        public void SaveApplications(string androidId, DeviceApplicationInfo[] apps)
        {
            // A void operation, so Invoke's results are not read. A fault still throws here.
            Invoke("SaveApplications", new object[] { androidId, apps });
        }

        public void SaveApplicationsAsync(string androidId, DeviceApplicationInfo[] apps)
        {
            // The completion callback does nothing, so the caller is never told whether the save
            // succeeded or failed.
            Send("SaveApplications", new object[] { androidId, apps }, e => { });
        }

        [SoapDocumentMethod(Action + "CreateDeviceLog")]
        public void CreateDeviceLog(string androidId, DeviceLogInfo log)
        {
            Invoke("CreateDeviceLog", new object[] { androidId, log });
        }

        public void CreateDeviceLogAsync(string androidId, DeviceLogInfo log)
        {
            // As with SaveApplicationsAsync, completion and any error are ignored.
            Send("CreateDeviceLog", new object[] { androidId, log }, e => { });
        }

        [SoapDocumentMethod(Action + "CheckForUpdate")]
        public UpdateCheckResponse CheckForUpdate(int clientNo, string appName, int versionCode)
        {
            // Offered only synchronously, so it blocks the calling thread for the whole round
            // trip, including when called on the UI thread.
            return (UpdateCheckResponse)Invoke("CheckForUpdate", new object[] { clientNo, appName, versionCode })[0];
        }

        [SoapDocumentMethod(Action + "GetClientPreferences")]
        public ClientPreferenceInfo[] GetClientPreferences(int clientNo, string securityCode, string category)
        {
            // Also synchronous only. The whole array is element 0 of Invoke's results.
            return (ClientPreferenceInfo[])Invoke("GetClientPreferences", new object[] { clientNo, securityCode, category })[0];
        }

        /// <summary>
        /// Starts the call; its completion comes back on the synchronization context of the caller.
        /// </summary>
        void Send(string methodName, object[] parameters, Action<InvokeCompletedEventArgs> completed)
        {
            // InvokeAsync hands its callback the InvokeCompletedEventArgs as a plain object, hence
            // the cast. The user state is null, so when several calls of one operation overlap, a
            // completion can't be matched to the call that started it.
            InvokeAsync(methodName, parameters, state => completed((InvokeCompletedEventArgs)state), null);
        }
    }

    /// <summary>
    /// Shared base of the per-operation completion arguments. It keeps the raw response values and
    /// exposes the first one typed as T, so each subclass only fixes T.
    /// </summary>
    public class SoapCompletedEventArgs<T> : AsyncCompletedEventArgs
    {
        readonly object[] results;

        /// <summary>
        /// Error, Cancelled and UserState go to AsyncCompletedEventArgs, which supplies the check
        /// that Result runs. The results array reference is kept as given.
        /// </summary>
        internal SoapCompletedEventArgs(InvokeCompletedEventArgs e) : base(e.Error, e.Cancelled, e.UserState)
        {
            results = e.Results;
        }

        public T Result
        {
            get
            {
                // RaiseExceptionIfNecessary throws a TargetInvocationException wrapping Error when
                // the call failed, and an InvalidOperationException when it was cancelled.
                // Handlers therefore test e.Error before reading Result.
                RaiseExceptionIfNecessary();
                // Element 0 is the operation's return value. For GetClientAppsCompletedEventArgs,
                // T is ServerApplicationInfo[] and the cast yields the deserialized array.
                return (T)results[0];
            }
        }
    }

    public class GetClientByUsernamePasswordCompletedEventArgs : SoapCompletedEventArgs<ClientInfo>
    {
        internal GetClientByUsernamePasswordCompletedEventArgs(InvokeCompletedEventArgs e) : base(e) { }
    }

    public class GetClientByInstallKeyCompletedEventArgs : SoapCompletedEventArgs<ClientInfo>
    {
        internal GetClientByInstallKeyCompletedEventArgs(InvokeCompletedEventArgs e) : base(e) { }
    }

    public class GetClientAppsCompletedEventArgs : SoapCompletedEventArgs<ServerApplicationInfo[]>
    {
        internal GetClientAppsCompletedEventArgs(InvokeCompletedEventArgs e) : base(e) { }
    }

    public class CheckForUpdateCompletedEventArgs : SoapCompletedEventArgs<UpdateCheckResponse>
    {
        internal CheckForUpdateCompletedEventArgs(InvokeCompletedEventArgs e) : base(e) { }
    }

    public class GetClientPreferencesCompletedEventArgs : SoapCompletedEventArgs<ClientPreferenceInfo[]>
    {
        internal GetClientPreferencesCompletedEventArgs(InvokeCompletedEventArgs e) : base(e) { }
    }

    /// <summary>
    /// Handler signatures for the three completion events. The sender is the MTA_Installer proxy
    /// that made the call.
    /// </summary>
    public delegate void GetClientByUsernamePasswordCompletedEventHandler(object sender, GetClientByUsernamePasswordCompletedEventArgs e);
    public delegate void GetClientByInstallKeyCompletedEventHandler(object sender, GetClientByInstallKeyCompletedEventArgs e);
    public delegate void GetClientAppsCompletedEventHandler(object sender, GetClientAppsCompletedEventArgs e);

    /// <summary>
    /// XmlSerializer writes each public read/write property as a child element of the same name in
    /// this namespace, in the order the properties are declared. Renaming or reordering them
    /// changes the message. An element missing from a response leaves its property at the default,
    /// such as ClientNo 0 or SecurityCode null.
    /// </summary>
    [XmlType(Namespace = "http://tempuri.org/")]
    public class ClientInfo
    {
        public int ClientNo { get; set; }
        public string SecurityCode { get; set; }
    }

    [XmlType(Namespace = "http://tempuri.org/")]
    public class ClientPreferenceInfo
    {
        public string PreferenceKey { get; set; }
        public string PreferenceValue { get; set; }
    }

    [XmlType(Namespace = "http://tempuri.org/")]
    public class DeviceInfo
    {
        public string AndroidID { get; set; }
        public int ClientID { get; set; }
        public string Manufacturer { get; set; }
        public string ModelName { get; set; }
        public string ProductName { get; set; }
        public string SerialNum { get; set; }
        public string AndroidVersion { get; set; }
        public string Brand { get; set; }
    }

    [XmlType(Namespace = "http://tempuri.org/")]
    public class DeviceLogInfo
    {
        public string Subject { get; set; }
        public string Description { get; set; }
        public DeviceLogType LogType { get; set; }
    }

    /// <summary>
    /// XmlSerializer writes enum values by member name, so Removal goes on the wire as the text
    /// Removal. Renaming a member changes the message; reordering members does not.
    /// </summary>
    [XmlType(Namespace = "http://tempuri.org/")]
    public enum DeviceLogType
    {
        Installation,
        Removal
    }

    [XmlType(Namespace = "http://tempuri.org/")]
    public class DeviceApplicationInfo
    {
        public int ServerApplicationID { get; set; }
        public int VersionCode { get; set; }
        public string VersionString { get; set; }
    }

    [XmlType(Namespace = "http://tempuri.org/")]
    public enum InstallFromLocation
    {
        HostedUrl,
        GooglePlay
    }

    [XmlType(Namespace = "http://tempuri.org/")]
    public class UpdateCheckResponse
    {
        public UpgradeAvailable Upgradeable { get; set; }
        public string ApplicationName { get; set; }
        public string ApplicationTitle { get; set; }
        public string HostedUrl { get; set; }
        public string FileName { get; set; }
    }

    /// <summary>
    /// None is the first member and so the default. An UpdateCheckResponse whose Upgradeable
    /// element is absent therefore reads as None.
    /// </summary>
    [XmlType(Namespace = "http://tempuri.org/")]
    public enum UpgradeAvailable
    {
        None,
        UpgradeAvailable,
        MandatoryUpgrade,
        MandatoryDowngrade
    }
}
