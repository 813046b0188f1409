// Stand-in for Xamarin's Android.Content and Android.Content.PM (Mono.Android): contexts, intents,
// shared preferences and the package manager, answered from the device folder (Device.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content.PM;

namespace Android.Content
{
    public enum FileCreationMode
    {
        Private = 0,
        WorldReadable = 1
    }

    [Flags]
    public enum PackageContextFlags
    {
        IgnoreSecurity = 2
    }

    public class ContentResolver
    {
    }

    public class Context
    {
        internal readonly string Package;

        internal Context(string package) => Package = package;

        protected Context() : this(Device.App?.Package)
        {
        }

        public Context ApplicationContext => Device.App.Application;

        public ApplicationInfo ApplicationInfo => new ApplicationInfo { PackageName = Package };

        public PackageManager PackageManager => new PackageManager();

        public ContentResolver ContentResolver => new ContentResolver();

        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) =>
            new SharedPreferences(Device.PreferencesFile(Package, name));

        /// <summary>
        /// The flags are ignored, and the returned context can read any installed package's
        /// preferences files. On Android, another package's private files stay unreadable unless
        /// that package made them readable.
        /// </summary>
        public Context CreatePackageContext(string packageName, PackageContextFlags flags)
        {
            PackageManager.GetPackageInfo(packageName, 0);
            return new Context(packageName);
        }

        public void StartActivity(Intent intent) => Device.StartActivity(intent);
    }

    public class Intent
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionDelete = "android.intent.action.DELETE";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";

        internal Type Component;

        public Intent()
        {
        }

        public Intent(string action) => Action = action;

        public Intent(string action, Android.Net.Uri uri) : this(action) => Data = uri;

        public Intent(Context packageContext, Type type) => Component = type;

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public string Type { get; set; }
        public string Package { get; set; }

        public Intent AddCategory(string category) => this;

        public Intent SetData(Android.Net.Uri data)
        {
            Data = data;
            return this;
        }

        public Intent SetDataAndType(Android.Net.Uri data, string type)
        {
            Type = type;
            return SetData(data);
        }
    }

    public interface ISharedPreferences
    {
        string GetString(string key, string defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor PutInt(string key, int value);
        bool Commit();
    }

    /// <summary>
    /// One named preferences file of a package, kept as Android keeps it: a map of typed entries.
    /// An editor works on its own copy until Commit writes it.
    /// </summary>
    class SharedPreferences : ISharedPreferences, ISharedPreferencesEditor
    {
        readonly string file;
        readonly XElement map;

        internal SharedPreferences(string file)
        {
            this.file = file;
            map = File.Exists(file) ? XElement.Load(file) : new XElement("map");
        }

        internal IEnumerable<XElement> Entries => map.Elements();

        /// <summary>
        /// Only string entries are looked at, so a key stored with PutInt returns defValue here,
        /// whereas Android throws a ClassCastException.
        /// </summary>
        public string GetString(string key, string defValue) =>
            map.Elements("string").FirstOrDefault(e => (string)e.Attribute("name") == key)?.Value ?? defValue;

        /// <summary>
        /// Each reader and each editor holds the file as it was when created, so a preferences
        /// object obtained before a Commit keeps returning the old values. On Android, the same
        /// object sees a commit at once.
        /// </summary>
        public ISharedPreferencesEditor Edit() => new SharedPreferences(file);

        public ISharedPreferencesEditor PutString(string key, string value) => Put(new XElement("string", value), key);

        public ISharedPreferencesEditor PutInt(string key, int value) => Put(new XElement("int", new XAttribute("value", value)), key);

        ISharedPreferencesEditor Put(XElement entry, string key)
        {
            map.Elements().Where(e => (string)e.Attribute("name") == key).Remove();
            entry.Add(new XAttribute("name", key));
            map.Add(entry);
            return this;
        }

        public bool Commit()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            map.Save(file);
            return true;
        }
    }
}

namespace Android.Content.PM
{
    public enum PackageInfoFlags
    {
        MetaData = 128
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Portrait = 1
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 128
    }

    public class ApplicationInfo
    {
        public string PackageName { get; set; }
    }

    public class PackageInfo
    {
        public string PackageName { get; set; }
        public int VersionCode { get; set; }
        public string VersionName { get; set; }
    }

    public class PackageManager
    {
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) =>
            Device.Packages().FirstOrDefault(p => p.PackageName == packageName) ?? throw new NameNotFoundException(packageName);

        public IList<ApplicationInfo> GetInstalledApplications(PackageInfoFlags flags) =>
            Device.Packages().Select(p => new ApplicationInfo { PackageName = p.PackageName }).ToList();

        public Intent GetLaunchIntentForPackage(string packageName) =>
            Device.Packages().Any(p => p.PackageName == packageName) ? new Intent(Intent.ActionMain) { Package = packageName } : null;

        public class NameNotFoundException : Exception
        {
            public NameNotFoundException(string name) : base(name)
            {
            }
        }
    }
}
