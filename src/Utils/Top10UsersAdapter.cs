/*
 * List adapter for the top-ten user ranking. GetTop10UsersAsync fills userList from the REST
 * service, and each row shows a rank and an underlined username. Count reads userList directly, so
 * the list must be loaded before the adapter is attached.
 */
using Android.App;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using ModernMemeMaker.Classes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ModernMemeMaker.Utils
{
    public class Top10UsersAdapter : BaseAdapter
    {
        public List<KeyValuePair<int, string>> userList;

        private Activity context;

        public override int Count
        {
            get
            {
                return userList.Count;
            }
        }

        public Top10UsersAdapter(Activity context)
        {
            this.context = context;
        }

        public async Task GetTop10UsersAsync()
        {
            // A failed request assigns null, which leaves the list in the same state as before
            // loading.
            userList = await RestService.GetTop10Users();
        }

        public override Java.Lang.Object GetItem(int position)
        {
            return null;
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View view, ViewGroup parent)
        {
            View vi = view;
            if (vi == null)
                vi = context.LayoutInflater.Inflate(Resource.Layout.listview_layout_users, parent, false);

            TextView textViewPosition = vi.FindViewById<TextView>(Resource.Id.textViewUserTop10Position);
            TextView textViewUsername = vi.FindViewById<TextView>(Resource.Id.textViewUserTop10Username);

            // Rows are recycled, so the underline flag is OR-ed in on every call, and setting it
            // twice has no extra effect. The rank shown is the position plus one, so position 0
            // shows #1.
            textViewUsername.PaintFlags |= PaintFlags.UnderlineText;

            //set textview texts
            textViewPosition.Text = "#" + (position + 1);
            textViewUsername.Text = userList.ElementAt(position).Value;

            return vi;
        }
    }
}
