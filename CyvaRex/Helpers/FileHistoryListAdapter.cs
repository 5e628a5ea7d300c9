/*
 * Shows stored file paths in the platform's two-line list item, with the file name on top and its
 * folder path below. The paths are copied into Items at construction, and each row's id is its
 * position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Graphics;
using Android.Text;
using Android.Views;
using Android.Widget;
using CyvaRex.Subtitle;
using CyvaRex.Subtitle.Writer;

namespace CyvaRex.Helpers
{
    public class FileHistoryListAdapter : BaseAdapter<string>
    {
        private readonly Activity _context;
        public readonly List<string> Items;
        
        public FileHistoryListAdapter(Activity context, IEnumerable<string> data)
        {
            _context = context;
            Items = data.ToList();
        }
        
        public override long GetItemId(int position) { return position; }
        
        public override string this[int position] { get { return Items[position]; } }
        
        public override int Count { get { return Items.Count; } }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // Reuses the recycled row when one is given; otherwise it inflates a new one without a
            // parent.
            View view = convertView ?? _context.LayoutInflater.Inflate(Android.Resource.Layout.SimpleListItem2, null);

            // For example, "/sdcard/subs/a.ass" shows "a.ass" over "/sdcard/subs/", and a path
            // with no '/' shows itself over "/".
            string[] folders = Items[position].Split('/');

            string title = folders[folders.Length - 1];
            string subtitle = string.Join("/", folders.Take(folders.Length - 1)) + "/";
            
            view.FindViewById<TextView>(Android.Resource.Id.Text1).Text = title;
            view.FindViewById<TextView>(Android.Resource.Id.Text2).Text = subtitle;
            
            return view;
        }
    }
}
