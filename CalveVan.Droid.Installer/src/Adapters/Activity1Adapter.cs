/*
 * Builds the row list for a ListView that groups server applications by category, with one header
 * row per category followed by that category's applications. The constructor flattens the items
 * into a single rows list that mixes category strings and application entries. GetView tells the
 * two kinds apart by type, inflating a header layout for strings and an application layout with
 * install, run, remove and upgrade buttons for entries. Each button's Tag carries the
 * ApplicationID or ApplicationName, which the click handlers use to find the item in the list they
 * were given and pass to the shared controller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using UrlImageViewHelper;
using Android.Views;
using Android.Widget;
using CalveVan.Droid.DB;

namespace CalveVan.Droid.Installer.Adapters
{
    class Activity1Adapter : BaseAdapter<ServerApplicationInfo>
    {
        /// <summary>
        /// The list as passed in, kept so the click handlers can find an item from a button's Tag.
        /// </summary>
        List<ServerApplicationInfo> items;
        Activity context;
        ServerApplicationsController controller;

        /// <summary>
        /// Maps each category to its applications; a null Category would make Dictionary.Add throw.
        /// </summary>
        Dictionary<string, List<ServerApplicationInfo>> items_list;

        /// <summary>
        /// Flattened display order: each category string is followed by its ServerApplicationInfo
        /// entries. For example, X(A), Y(B) and Z(A) give groups A={X,Z} and B={Y}, and five rows
        /// in total.
        /// </summary>
        readonly IList<object> rows;

        public Activity1Adapter(Activity context, List<ServerApplicationInfo> items, ServerApplicationsController controller)
        {
            this.context = context;
            this.items = items;
            this.controller = controller;

            items_list = new Dictionary<string, List<ServerApplicationInfo>>();
            foreach (string header in items.Select(i=>i.Category).Distinct())
            {
                items_list.Add(header, items.Where(i=>i.Category == header).ToList());
            }

            this.rows = new List<object>();
            
            foreach (string group_header in items_list.Keys)
            {
                rows.Add(group_header);

                foreach (var entry in items_list[group_header])
                    rows.Add(entry);
            }
        }

        public override long GetItemId(int position)
        {
            return position;
        }
        public override ServerApplicationInfo this[int position]
        {
            get { return (ServerApplicationInfo)rows[position]; }
        }
        /// <summary>
        /// Counts header rows as well as application rows, so it can be larger than the number of
        /// items.
        /// </summary>
        public override int Count
        {
            get { return rows.Count(); }
        }
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var row = rows[position];

            View view = null;

            // Header rows are plain strings and get a view that is neither clickable nor
            // long-clickable.
            if (row is string)
            {
                view = context.LayoutInflater.Inflate(Resource.Layout.ApplicationListHeader, null);
                view.Clickable = false;
                view.LongClickable = false;
                view.SetOnClickListener(null);
                view.FindViewById<TextView>(Resource.Id.txtApplicationListHeader).Text = (string)row;
            }
            else
            {
                view = context.LayoutInflater.Inflate(Resource.Layout.ApplicationListAdapter, null);

                ServerApplicationInfo item = (ServerApplicationInfo)rows[position];

                // Shows the title and version, for example "Forms v1.2".
                view.FindViewById<TextView>(Resource.Id.Text1).Text = item.ApplicationTitle + " v" + item.VersionString;
                view.FindViewById<TextView>(Resource.Id.Text2).Text = Utilities.InstalledTitle(context,item); 
                Button btnInstall = view.FindViewById<Button>(Resource.Id.btnInstall);
                Button btnRemove = view.FindViewById<Button>(Resource.Id.btnRemoveApp);
                Button btnRun = view.FindViewById<Button>(Resource.Id.btnRunApp);
                Button btnUpgrade = view.FindViewById<Button>(Resource.Id.btnUpgradeApp);
                var image = view.FindViewById<ImageView>(Resource.Id.Image);

                // Installed apps show remove and run, and the install button is relabelled "Re
                // Install". Otherwise run and remove are set to Invisible, which keeps their
                // layout space.
                if (item.IsInstalled)
                {
                    btnRemove.Tag = item.ApplicationName; btnRemove.Click += RemoveApp_Click; btnRemove.Enabled = true; btnRemove.Visibility = ViewStates.Visible;
                    btnRun.Tag = item.ApplicationName; btnRun.Click += RunApp_Click; btnRun.Visibility = ViewStates.Visible;
                    btnInstall.Tag = item.ApplicationID; btnInstall.Click += InstallApp_Click; btnInstall.Text = "Re Install";
                }
                else
                {
                    btnInstall.Tag = item.ApplicationID; btnInstall.Click += InstallApp_Click;
                    btnRun.Visibility = ViewStates.Invisible;
                    btnRemove.Visibility = ViewStates.Invisible;
                }
                if (item.IsUpgradeable)
                {
                    btnUpgrade.Tag = item.ApplicationName; btnUpgrade.Click += UpgradeApp_Click; btnUpgrade.Enabled = true; btnUpgrade.Visibility = ViewStates.Visible;
                }
                else
                {
                    btnUpgrade.Visibility = ViewStates.Invisible;
                }

                // UrlImageViewHelper loads the image from the URL and shows the Icon drawable as
                // its default. With no URL, the layout's own image stays.
                if (!String.IsNullOrEmpty(item.ImageUrl))
                {
                    image.SetUrlDrawable(item.ImageUrl, Resource.Drawable.Icon);
                }
            }
            return view;
        }

        /// <summary>
        /// The button is disabled before the install starts, so repeated clicks are ignored. It
        /// stays disabled here, and the list is rebuilt with new views when the controller reports
        /// completion.
        /// </summary>
        void InstallApp_Click(object sender, EventArgs e)
        {
            Button btn = (Button)sender;
            if (btn.Enabled)
            {
                btn.Enabled = false;
                Utilities.ClearCache();
                // The Tag holds the boxed ApplicationID set in GetView, so it is unboxed as int.
                // FirstOrDefault yields null when no item matches.
                ServerApplicationInfo item = items.Where(a => a.ApplicationID == (int)btn.Tag).FirstOrDefault();
                controller.Install(item);
            }
        }

        void RunApp_Click(object sender, EventArgs e)
        {
            Button btn = (Button)sender;
            if (btn.Enabled)
            {
                btn.Enabled = false;
                Utilities.ClearCache();
                ServerApplicationInfo item = items.Where(a => a.ApplicationName == btn.Tag.ToString()).FirstOrDefault();
                controller.Run(item);
                // Unlike the other handlers, run re-enables its button as soon as controller.Run
                // returns.
                btn.Enabled = true;
            }
        }

        void UpgradeApp_Click(object sender, EventArgs e)
        {
            Button btn = (Button)sender;
            if (btn.Enabled)
            {
                btn.Enabled = false;
                Utilities.ClearCache();
                ServerApplicationInfo item = items.Where(a => a.ApplicationName == btn.Tag.ToString()).FirstOrDefault();
                // Checks upgradeability again against the device before installing. If the check
                // fails, the button stays disabled.
                if (Utilities.IsUpgradeable(context, item))
                {
                    controller.Install(item);
                }
            }
        }

        void RemoveApp_Click(object sender, EventArgs e)
        {
            Button btn = (Button)sender;
            if (btn.Enabled)
            {
                btn.Enabled = false;
                Utilities.ClearCache();
                // Uninstalls by package name only if the device still reports the app as
                // installed.
                if (Utilities.IsInstalled(context, btn.Tag.ToString()))
                {
                    controller.UnInstall(btn.Tag.ToString());
                }
            }
        }
    }
}
