// The device stand-in: does the host's (Android's) part for an app built against this Android stand-in.
// It installs the app's package from its AndroidManifest.xml, creates its application object, starts its
// MainLauncher activity on one UI thread, and takes a user's touches as typed commands (see README).
// Installed packages, preferences, the Download folder and the android id live in the device folder.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Android.Views;
using Android.Widget;

static class Device
{
    internal class RunningApp
    {
        public string Package;
        public string Folder;
        public Type Resource;
        public Application Application;
        public readonly List<Activity> Activities = new List<Activity>();
    }

    class UiContext : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object state) => queue.Add(() => d(state));

        public override SynchronizationContext CreateCopy() => this;

        public override void OperationStarted() => Interlocked.Increment(ref pending);

        public override void OperationCompleted() => Interlocked.Decrement(ref pending);
    }

    internal static string Folder;
    internal static RunningApp App;
    static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
    static readonly List<Dialog> dialogs = new List<Dialog>();
    static Thread uiThread;
    static int pending;
    static string hud;

    static int Main(string[] args)
    {
        var rest = args.ToList();
        var at = rest.IndexOf("--device");
        Folder = at >= 0 && at + 1 < rest.Count ? rest[at + 1] : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".android-device");
        if (at >= 0)
            rest.RemoveRange(at, Math.Min(2, rest.Count - at));
        if (rest.Count != 1)
        {
            Console.Error.WriteLine("usage: Android.exe [--device FOLDER] APP.dll");
            return 2;
        }
        Directory.CreateDirectory(Folder);
        uiThread = new Thread(Loop) { IsBackground = true };
        uiThread.Start();
        Start(rest[0]);
        string line;
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            if (Console.IsInputRedirected)
                Print("> " + line);
            try
            {
                Command(line.Trim());
            }
            catch (Exception e)
            {
                Print(e.Message);
            }
        }
        // Calls and downloads already started (e.g. a device log) finish before the device ends.
        SpinWait.SpinUntil(() => pending == 0, 10000);
        return 0;
    }

    static void Loop()
    {
        SynchronizationContext.SetSynchronizationContext(new UiContext());
        foreach (var action in queue.GetConsumingEnumerable())
        {
            try
            {
                action();
            }
            catch (Exception e) when (!(e is ThreadAbortException))
            {
                Print("FATAL EXCEPTION: main\n" + e);
                End("crashed");
            }
        }
    }

    static T OnUi<T>(Func<T> function)
    {
        var result = default(T);
        using (var done = new ManualResetEventSlim())
        {
            queue.Add(() =>
            {
                try
                {
                    result = function();
                }
                finally
                {
                    done.Set();
                }
            });
            done.Wait();
        }
        return result;
    }

    static void OnUi(Action action) => OnUi(() => { action(); return 0; });

    internal static void RunOnUiThread(Action action)
    {
        if (Thread.CurrentThread == uiThread)
            action();
        else
            queue.Add(action);
    }

    internal static void Print(string text)
    {
        lock (queue)
            Console.WriteLine(text);
    }

    static void Start(string assemblyPath)
    {
        var folder = Path.GetDirectoryName(Path.GetFullPath(assemblyPath));
        var package = Install(File.ReadAllText(Path.Combine(folder, "AndroidManifest.xml")));
        var assembly = Assembly.LoadFrom(assemblyPath);
        OnUi(() =>
        {
            App = new RunningApp { Package = package, Folder = folder, Resource = assembly.GetTypes().FirstOrDefault(t => t.Name == "Resource") };
            var types = assembly.GetReferencedAssemblies().Select(Assembly.Load).Where(a => !a.GlobalAssemblyCache).Append(assembly).SelectMany(a => a.GetTypes()).ToList();
            var applicationType = types.FirstOrDefault(t => t.IsDefined(typeof(ApplicationAttribute), false)) ?? typeof(Application);
            App.Application = (Application)Activator.CreateInstance(applicationType, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                null, new object[] { IntPtr.Zero, JniHandleOwnership.DoNotTransfer }, null);
            Open(types.First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true));
        });
    }

    static void Open(Type type)
    {
        var activity = (Activity)Activator.CreateInstance(type);
        App.Activities.Add(activity);
        Print("activity opened: " + type.Name);
        activity.Create();
    }

    static void End(string reason)
    {
        if (App == null)
            return;
        Print("app ended: " + App.Package + " " + reason);
        App = null;
        dialogs.Clear();
        hud = null;
    }

    internal static void StartActivity(Intent intent)
    {
        var data = intent.Data?.ToString();
        if (intent.Component != null)
            queue.Add(() => { if (App != null) Open(intent.Component); });
        else if (intent.Action == Intent.ActionView && intent.Type == "application/vnd.android.package-archive")
            Install(File.ReadAllText(new Uri(data).LocalPath));
        else if (intent.Action == Intent.ActionDelete && data.StartsWith("package:"))
            Remove(data.Substring("package:".Length));
        else if (intent.Package != null)
            Print("package launched: " + intent.Package);
        else
            Print("intent started: " + intent.Action + " " + data);
    }

    static string PackagesFile => Path.Combine(Folder, "packages.xml");

    static XElement LoadPackages() => File.Exists(PackagesFile) ? XElement.Load(PackagesFile) : new XElement("packages");

    internal static List<PackageInfo> Packages() =>
        LoadPackages().Elements().Select(e => new PackageInfo
        {
            PackageName = (string)e.Attribute("package"),
            VersionCode = (int)e.Attribute("versionCode"),
            VersionName = (string)e.Attribute("versionName")
        }).ToList();

    /// <summary>
    /// Installs (or replaces) the package that a manifest describes; a stand-in APK is that manifest.
    /// </summary>
    static string Install(string manifestText)
    {
        var manifest = XElement.Parse(manifestText);
        var entry = new XElement("package", new[] { "package", "versionCode", "versionName" }
            .Select(name => new XAttribute(name, manifest.Attributes().First(a => a.Name.LocalName == name).Value)));
        var package = (string)entry.Attribute("package");
        Change(package, entry, "installed: " + package + " " + entry.Attribute("versionName").Value + " (" + entry.Attribute("versionCode").Value + ")");
        return package;
    }

    static void Remove(string package) => Change(package, null, "removed: " + package);

    /// <summary>
    /// Puts the package's new entry (none: removed) in the device's list. The running app ends when
    /// its own package changes.
    /// </summary>
    static void Change(string package, XElement entry, string what)
    {
        var packages = LoadPackages();
        packages.Elements().Where(e => (string)e.Attribute("package") == package).Remove();
        packages.Add(entry);
        packages.Save(PackagesFile);
        Print("package " + what);
        if (App?.Package == package)
            End("(its package was " + what.Substring(0, what.IndexOf(':')) + ")");
    }

    internal static string PreferencesFile(string package, string name) => Path.Combine(Folder, "data", package, "shared_prefs", name + ".xml");

    internal static string AndroidId()
    {
        var file = Path.Combine(Folder, "android_id");
        // One id serves every app using this device folder, whereas current Android gives each app
        // signing key its own ANDROID_ID.
        if (!File.Exists(file))
            File.WriteAllText(file, Guid.NewGuid().ToString("N").Substring(0, 16));
        return File.ReadAllText(file);
    }

    internal static void Show(Dialog dialog)
    {
        // With no app running, the dialog is dropped silently. Android throws a BadTokenException
        // when a dialog is shown for an activity that is gone.
        if (App == null || dialogs.Contains(dialog))
            return;
        dialogs.Add(dialog);
        Print("dialog shown: " + dialog.Describe());
    }

    internal static void Dismiss(Dialog dialog)
    {
        if (dialogs.Remove(dialog))
            Print("dialog dismissed: " + dialog.Title);
    }

    internal static void SetHud(string status)
    {
        if (status != null)
            Print("HUD shown: " + status);
        else if (hud != null)
            Print("HUD dismissed");
        hud = status;
    }

    internal static string ResourceName(string kind, int value) =>
        App.Resource.GetNestedType(kind).GetFields().First(f => (int)f.GetValue(null) == value).Name;

    internal static View Inflate(int layout) =>
        Build(XElement.Load(Path.Combine(App.Folder, "Resources", "layout", ResourceName("Layout", layout) + ".axml")));

    static View Build(XElement element)
    {
        // An element that names no known widget class becomes a plain ViewGroup here, where
        // Android's inflater throws an InflateException.
        var view = (View)Activator.CreateInstance(typeof(View).Assembly.GetType("Android.Widget." + element.Name.LocalName) ?? typeof(ViewGroup));
        string Attribute(string name) => element.Attributes().FirstOrDefault(a => a.Name.LocalName == name)?.Value;
        if (Attribute("id") is string id)
        {
            view.IdName = id.Substring(id.IndexOf('/') + 1);
            view.Id = (int)App.Resource.GetNestedType("Id").GetField(view.IdName).GetValue(null);
        }
        if (view is TextView text)
            text.Text = Attribute("text") ?? "";
        if (Attribute("visibility") is string visibility)
            view.Visibility = (ViewStates)Enum.Parse(typeof(ViewStates), visibility, true);
        view.Children = element.Elements().Select(Build).ToList();
        return view;
    }

    static string Screen()
    {
        if (App == null)
            return "(no app running)";
        var activity = App.Activities.Last();
        var screen = new StringBuilder("== " + activity.GetType().Name + " ==\n");
        if (activity.Content != null)
            Render(activity.Content, screen, "");
        foreach (var dialog in dialogs)
            screen.AppendLine(dialog.Describe());
        if (hud != null)
            screen.AppendLine("HUD: " + hud);
        return screen.ToString().TrimEnd();
    }

    static void Render(View view, StringBuilder screen, string indent)
    {
        if (view.IdName != null)
        {
            screen.Append(indent + view.IdName + " " + view.GetType().Name);
            if (view is TextView text)
                screen.Append(" \"" + text.Text + "\"");
            if (view is ImageView image && image.Image != null)
                screen.Append(" " + image.Image);
            if (view.Visibility != ViewStates.Visible)
                screen.Append(" (" + view.Visibility.ToString().ToLower() + ")");
            screen.AppendLine(view.Enabled ? "" : " (disabled)");
        }
        var rows = view is ListView;
        for (var n = 0; n < view.Children.Count; n++)
        {
            if (rows)
                screen.AppendLine(indent + "  row " + n + ":");
            Render(view.Children[n], screen, rows ? indent + "    " : indent);
        }
    }

    /// <summary>
    /// The view with that id on the top activity, or in one row of its list.
    /// </summary>
    static View FindView(string id, string row)
    {
        var root = App?.Activities.Last().Content;
        if (row != null)
            root = root?.Find(v => v is ListView)?.Children.ElementAtOrDefault(int.TryParse(row, out var n) ? n : -1);
        return root?.Find(v => v.IdName == id);
    }

    static void Command(string line)
    {
        var words = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
        var rest = line.Substring(words.FirstOrDefault()?.Length ?? 0).Trim();
        var first = words.ElementAtOrDefault(1);
        var second = words.ElementAtOrDefault(2);
        switch (words.FirstOrDefault())
        {
            case null:
                break;
            case "screen":
                Print(OnUi(Screen));
                break;
            case "type":
                OnUi(() =>
                {
                    if (FindView(first, null) is TextView view)
                        view.Text = second ?? "";
                    else
                        Print("no text field " + first);
                });
                break;
            case "click":
                OnUi(() =>
                {
                    var view = FindView(first, second);
                    if (view == null)
                        Print("no view " + first + (second == null ? "" : " in row " + second));
                    else if (dialogs.Count > 0)
                        Print("a dialog is open");
                    else if (view.Visibility != ViewStates.Visible || !view.Enabled)
                        Print(first + " is not visible and enabled");
                    else
                        view.PerformClick();
                });
                break;
            case "press":
                OnUi(() =>
                {
                    if (!(dialogs.LastOrDefault() is AlertDialog dialog && dialog.Press(rest)))
                        Print("no button " + rest);
                });
                break;
            case "cancel":
                OnUi(() =>
                {
                    var dialog = dialogs.LastOrDefault();
                    if (dialog?.Cancelable == true)
                        dialog.Cancel();
                    else
                        Print("nothing to cancel");
                });
                break;
            // Here back closes the top activity at once and drops its dialogs, with no lifecycle
            // callbacks. On Android, back first cancels a showing cancelable dialog, and a
            // non-cancelable one swallows the press. Only then is the activity finished, with its
            // pause, stop and destroy callbacks.
            case "back":
                OnUi(() =>
                {
                    if (App == null)
                        return;
                    var activity = App.Activities.Last();
                    App.Activities.Remove(activity);
                    dialogs.RemoveAll(d => d.Owner == activity);
                    Print("activity closed: " + activity.GetType().Name);
                    if (App.Activities.Count == 0)
                        End("(closed)");
                });
                break;
            case "install":
                var manifest = File.ReadAllText(rest);
                OnUi(() => Install(manifest));
                break;
            case "packages":
                Packages().ForEach(p => Print(p.PackageName + " " + p.VersionName + " (" + p.VersionCode + ")"));
                break;
            case "prefs":
                foreach (var entry in new SharedPreferences(PreferencesFile(first, second)).Entries)
                    Print(entry.Attribute("name").Value + " = " + ((string)entry.Attribute("value") ?? entry.Value) + " (" + entry.Name + ")");
                break;
            case "wait":
                var until = DateTime.Now.AddSeconds(30);
                while (!OnUi(Screen).Contains(rest))
                {
                    if (DateTime.Now > until)
                    {
                        Print("timed out waiting for: " + rest);
                        break;
                    }
                    Thread.Sleep(100);
                }
                break;
            default:
                Print("commands: screen, type ID TEXT, click ID [ROW], press BUTTON, cancel, back, install APKFILE, packages, prefs PACKAGE NAME, wait TEXT, quit");
                break;
        }
    }
}
