// Stand-in for Xamarin's Android.OS, Android.Net, Android.Provider, Android.Runtime, Java.IO and
// Java.Lang (Mono.Android): what the app reads of the device, answered by the device stand-in.
using System;

namespace Android
{
    public class Resource
    {
        public class Drawable
        {
            public const int IcDialogAlert = 17301543;
        }
    }
}

namespace Android.OS
{
    public class Bundle
    {
    }

    public static class Build
    {
        public static string Manufacturer => "Stand-in";
        public static string Model => "Device stand-in";
        public static string Product => "standin";
        public static string Brand => "stand-in";

        public static class VERSION
        {
            /// <summary>
            /// Fixed at "4.4" here, like the other Build values; on a device Build reports the
            /// installed system's own values.
            /// </summary>
            public static string Release => "4.4";
        }
    }

    public static class Environment
    {
        public const string DirectoryDownloads = "Download";

        public static Java.IO.File GetExternalStoragePublicDirectory(string type) =>
            new Java.IO.File(System.IO.Path.Combine(Device.Folder, type));
    }
}

namespace Android.Net
{
    public class Uri
    {
        readonly string text;

        Uri(string text) => this.text = text;

        public static Uri Parse(string uriString) => new Uri(uriString);

        public static Uri FromFile(Java.IO.File file) => new Uri("file://" + file.Path);

        public static Uri FromParts(string scheme, string ssp, string fragment) =>
            new Uri(scheme + ":" + ssp + (fragment == null ? "" : "#" + fragment));

        public override string ToString() => text;
    }
}

namespace Android.Provider
{
    public class Settings
    {
        public class Secure
        {
            public const string AndroidId = "android_id";

            /// <summary>
            /// Ignores the resolver and answers only AndroidId; any other name gives null here,
            /// where Android reads that setting from its settings provider.
            /// </summary>
            public static string GetString(Android.Content.ContentResolver resolver, string name) =>
                name == AndroidId ? Device.AndroidId() : null;
        }
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0
    }

    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path) => Path = path;

        public string Path { get; }

        public override string ToString() => Path;
    }
}

namespace Java.Lang
{
    public class Object
    {
        readonly object value;

        public Object()
        {
        }

        Object(object value) => this.value = value;

        public static implicit operator Object(int value) => new Object(value);

        public static implicit operator Object(string value) => new Object(value);

        public static explicit operator int(Object value) => (int)value.value;

        public override string ToString() => value?.ToString() ?? base.ToString();
    }
}
