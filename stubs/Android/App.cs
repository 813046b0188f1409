// Stand-in for Xamarin's Android.App (Mono.Android): activities, the application object and dialogs,
// shown and operated on the device stand-in (Device.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
    }

    public class Application : Context
    {
        protected Application(IntPtr javaReference, JniHandleOwnership transfer)
        {
        }
    }

    public class Activity : Context
    {
        internal View Content;

        public ScreenOrientation RequestedOrientation { get; set; }

        public LayoutInflater LayoutInflater => new LayoutInflater();

        /// <summary>
        /// Android throws SuperNotCalledException when an OnCreate override skips the base call;
        /// this stub checks nothing. Nothing else of the activity lifecycle follows OnCreate here.
        /// </summary>
        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        internal void Create() => OnCreate(null);

        public void SetContentView(int layoutResID) => Content = LayoutInflater.Inflate(layoutResID, null);

        public T FindViewById<T>(int id) where T : View => Content?.FindViewById<T>(id);

        public void RunOnUiThread(Action action) => Device.RunOnUiThread(action);
    }

    public class DialogClickEventArgs : EventArgs
    {
        internal DialogClickEventArgs(int which) => Which = which;

        public int Which { get; }
    }

    public class Dialog
    {
        internal readonly Context Owner;
        internal string Title;
        internal bool Cancelable = true;

        public Dialog(Context context) => Owner = context;

        public event EventHandler CancelEvent;

        public void SetTitle(string title) => Title = title;

        public void SetCancelable(bool flag) => Cancelable = flag;

        public void Show() => Device.Show(this);

        public void Dismiss() => Device.Dismiss(this);

        internal void Cancel()
        {
            Dismiss();
            CancelEvent?.Invoke(this, EventArgs.Empty);
        }

        internal virtual string Describe() => "Dialog \"" + Title + "\"";
    }

    public class AlertDialog : Dialog
    {
        internal string Message;
        internal readonly SortedDictionary<int, (string Text, EventHandler<DialogClickEventArgs> Handler)> Buttons =
            new SortedDictionary<int, (string, EventHandler<DialogClickEventArgs>)>(Comparer<int>.Create((a, b) => b.CompareTo(a)));

        protected AlertDialog(Context context) : base(context)
        {
        }

        public void SetMessage(string message) => Message = message;

        /// <summary>
        /// The icon is ignored here, while Android shows it beside the dialog's title.
        /// </summary>
        public void SetIcon(int iconId)
        {
        }

        public void SetButton(string text, EventHandler<DialogClickEventArgs> handler) => Buttons[-1] = (text, handler);

        public void SetButton2(string text, EventHandler<DialogClickEventArgs> handler) => Buttons[-2] = (text, handler);

        internal bool Press(string text)
        {
            var button = Buttons.FirstOrDefault(b => string.Equals(b.Value.Text, text, StringComparison.OrdinalIgnoreCase));
            if (button.Value.Text == null)
                return false;
            Dismiss();
            button.Value.Handler?.Invoke(this, new DialogClickEventArgs(button.Key));
            return true;
        }

        internal override string Describe() =>
            base.Describe() + ": " + Message + string.Concat(Buttons.Values.Select(b => " [" + b.Text + "]"));

        public class Builder
        {
            readonly Context context;

            public Builder(Context context) => this.context = context;

            public AlertDialog Create() => new AlertDialog(context);
        }
    }

    public enum ProgressDialogStyle
    {
        Spinner,
        Horizontal
    }

    public class ProgressDialog : AlertDialog
    {
        public ProgressDialog(Context context) : base(context)
        {
        }

        public int Max { get; set; }
        public int Progress { get; set; }
        public bool Indeterminate { get; set; }

        /// <summary>
        /// The style is ignored here, unlike Android, which switches between a spinner and a
        /// horizontal bar. Describe shows Progress/Max for every determinate dialog.
        /// </summary>
        public void SetProgressStyle(ProgressDialogStyle style)
        {
        }

        public static ProgressDialog Show(Context context, string title, string message, bool indeterminate) =>
            Show(context, title, message, indeterminate, false);

        public static ProgressDialog Show(Context context, string title, string message, bool indeterminate, bool cancelable)
        {
            var dialog = new ProgressDialog(context);
            dialog.SetTitle(title);
            dialog.SetMessage(message);
            dialog.Indeterminate = indeterminate;
            dialog.SetCancelable(cancelable);
            dialog.Show();
            return dialog;
        }

        internal override string Describe() =>
            "Progress \"" + Title + "\": " + Message + (Indeterminate ? "" : " " + Progress + "/" + Max);
    }
}
