// Stand-in for Xamarin's Android.Views and Android.Widget (Mono.Android): the views the app's layouts
// hold, inflated from its Resources/layout/*.axml by the device stand-in.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    public class View
    {
        internal string IdName;
        internal List<View> Children = new List<View>();

        public interface IOnClickListener
        {
        }

        public int Id { get; set; }
        public Java.Lang.Object Tag { get; set; }
        public ViewStates Visibility { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Clickable { get; set; }
        public bool LongClickable { get; set; }

        public event EventHandler Click;

        /// <summary>
        /// Empty here, so the listener is never called; Android calls it on each click.
        /// </summary>
        public void SetOnClickListener(IOnClickListener l)
        {
        }

        public T FindViewById<T>(int id) where T : View => (T)Find(v => v.Id == id);

        internal View Find(Func<View, bool> match) =>
            match(this) ? this : Children.Select(c => c.Find(match)).FirstOrDefault(v => v != null);

        internal void PerformClick() => Click?.Invoke(this, EventArgs.Empty);
    }

    public class ViewGroup : View
    {
    }

    public class LayoutInflater
    {
        /// <summary>
        /// Ignores root; Android's Inflate attaches the new view to root when root is not null.
        /// </summary>
        public View Inflate(int resource, ViewGroup root) => Device.Inflate(resource);
    }
}

namespace Android.Widget
{
    using Android.Views;

    public class TextView : View
    {
        public string Text { get; set; }
    }

    public class EditText : TextView
    {
    }

    public class Button : TextView
    {
    }

    public class ImageView : View
    {
        internal string Image;
    }

    public abstract class BaseAdapter
    {
        internal Action Changed;

        public abstract int Count { get; }

        public abstract long GetItemId(int position);

        public abstract View GetView(int position, View convertView, ViewGroup parent);

        public void NotifyDataSetChanged() => Changed?.Invoke();
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }
    }

    public abstract class AdapterView : ViewGroup
    {
        public class ItemSelectedEventArgs : EventArgs
        {
        }

        public class ItemClickEventArgs : EventArgs
        {
            public int Position { get; internal set; }
        }
    }

    /// <summary>
    /// Its children are its rows, built with the adapter's GetView whenever the data changes.
    /// </summary>
    public class ListView : AdapterView
    {
        BaseAdapter adapter;

        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        public BaseAdapter Adapter
        {
            get => adapter;
            set
            {
                adapter = value;
                // Builds all rows at once, none reused; Android's ListView builds only the rows on
                // screen and recycles views.
                adapter.Changed = () => Children = Enumerable.Range(0, adapter.Count).Select(i => adapter.GetView(i, null, this)).ToList();
                adapter.NotifyDataSetChanged();
            }
        }
    }
}
