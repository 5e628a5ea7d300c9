/*
 * Shows the items of a SubtitleData in a list view, reading Data.Items live so the row count
 * follows that list. Each row shows the start and end timecodes, text, style, actor and effect,
 * with placeholders for empty fields. Comment events get orange text. CurrentLineIndices finds the
 * dialogue events active at a given time and records the first one, whose timecodes GetView then
 * draws in a highlight color.
 */
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Graphics;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using CyvaRex.Subtitle;
using CyvaRex.Subtitle.Writer;
using Plugin.CurrentActivity;

namespace CyvaRex.Helpers
{
    public class SubtitleListAdapter : BaseAdapter<SubtitleItem>
    {
        private readonly Activity _context;
        public SubtitleData Data { get; }

        public SubtitleListAdapter(Activity context, SubtitleData data)
        {
            _context = context;
            Data = data;
        }

        public override long GetItemId(int position) { return position; }

        public override SubtitleItem this[int position] { get { return Data.Items[position]; } }

        public override int Count { get { return Data.Items.Count; } }

        /// <summary>
        /// -1 means no row is highlighted; only CurrentLineIndices changes it.
        /// </summary>
        int _currentLineIndex = -1;
        
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView ?? _context.LayoutInflater.Inflate(CyvaRex.Resource.Layout.listview_cell_layout, null);

            TextView start = view.FindViewById<TextView>(CyvaRex.Resource.Id.label_start);
            start.Text = AssWriter.GetTimecodeString(Data.Items[position].StartTime);
            
            TextView end = view.FindViewById<TextView>(CyvaRex.Resource.Id.label_end);
            end.Text = AssWriter.GetTimecodeString(Data.Items[position].EndTime);

            TextView content = view.FindViewById<TextView>(CyvaRex.Resource.Id.textview_content);
            content.Text = Data.Items[position].Text;

            TextView style = view.FindViewById<TextView>(CyvaRex.Resource.Id.textview_style);
            style.Text = !string.IsNullOrEmpty(Data.Items[position].StyleName) ? Data.Items[position].StyleName : "(No Style)";
            
            TextView actor = view.FindViewById<TextView>(CyvaRex.Resource.Id.textview_actor);
            actor.Text = !string.IsNullOrEmpty(Data.Items[position].Name) ? Data.Items[position].Name : "(No Actor)";
            
            TextView effect = view.FindViewById<TextView>(CyvaRex.Resource.Id.textview_effect);
            effect.Text = !string.IsNullOrEmpty(Data.Items[position].Effect) ? Data.Items[position].Effect : "(No Effect)";

            // Both branches set a color because a reused convertView keeps the colors of the row
            // it showed before.
            if (Data.Items[position].EventType == Subtitle.EventType.Comment)
            {
                content.SetTextColor(Color.Orange);
            }
            else
            {
                content.SetTextColor(Settings.DefaultTimecodeColor);
            }

            if (position == _currentLineIndex)
            {
                // A fixed RGB color, used only for the current row's start and end timecodes.
                Color highlightColor = new Color(68, 138, 255);
                start.SetTextColor(highlightColor);
                end.SetTextColor(highlightColor);
            }
            else
            {
                Color defaultColor = Settings.DefaultTimecodeColor;
                start.SetTextColor(defaultColor);
                end.SetTextColor(defaultColor);
            }
            
            return view;
        }

        /// <summary>
        /// An event is active when it is a dialogue and start ≤ ms &lt; end, so comments never
        /// count. For example, events [0, 2000) and [1000, 3000) at ms 1500 give {0, 1} and
        /// highlight row 0. At ms 3000 neither matches, and the result is {-1} rather than an empty
        /// array.
        /// </summary>
        public int[] CurrentLineIndices(int ms)
        {
            var result = new List<int>();
            for (int i = 0; i < Data.Items.Count; i++)
            {
                if (Data.Items[i].StartTime <= ms && Data.Items[i].EndTime > ms && Data.Items[i].EventType == EventType.Dialogue)
                {
                    result.Add(i);
                }
            }

            if (result.Count == 0)
            {
                _currentLineIndex = -1;
                return new [] {-1};
            }
            
            _currentLineIndex = result[0];
            return result.ToArray();
        }
    }
}
