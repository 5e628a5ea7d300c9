// Stand-in for android.widget: text views, buttons, check boxes, images, lists and spinners with their adapters, toasts, popup menus.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Views;
using StandIn;

namespace Android.Widget
{
    public class TextView : View
    {
        public TextView(Context context) : base(context) { }

        public string Text { get; set; } = "";
        public string Hint { get; set; }
        public Color CurrentTextColor { get; private set; }

        public void SetTextColor(Color color) { CurrentTextColor = color; }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
    }

    public class CompoundButton : Button
    {
        private bool isChecked;

        public CompoundButton(Context context) : base(context) { }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public bool Checked
        {
            get => isChecked;
            set
            {
                if (isChecked == value) return;
                isChecked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
            }
        }

        public override bool PerformClick()
        {
            Checked = !Checked;
            return base.PerformClick();
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }

            public bool IsChecked { get; }
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context) { }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }

        public Android.Graphics.Drawables.Drawable Drawable { get; private set; }

        public void SetImageBitmap(Bitmap bitmap) { Drawable = bitmap == null ? null : new Android.Graphics.Drawables.BitmapDrawable(bitmap); }

        /// <summary>
        /// Every resource id becomes a solid ColorDrawable here, using a colour looked up for that
        /// id; Android instead loads the drawable that the resource names.
        /// </summary>
        public void SetImageResource(int resId) { Drawable = new Android.Graphics.Drawables.ColorDrawable(new Color(Android.Resource.Color.Value(resId))); }
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context) { }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
    }

    public class ScrollView : ViewGroup
    {
        public ScrollView(Context context) : base(context) { }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context) { }
    }

    public interface IListAdapter
    {
        int Count { get; }
        Java.Lang.Object GetItem(int position);
        long GetItemId(int position);
        View GetView(int position, View convertView, ViewGroup parent);
        event EventHandler Changed;
    }

    public interface ISpinnerAdapter : IListAdapter
    {
    }

    public abstract class BaseAdapter : Java.Lang.Object, ISpinnerAdapter
    {
        public abstract int Count { get; }
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
        public virtual Java.Lang.Object GetItem(int position) => null;
        public event EventHandler Changed;

        public void NotifyDataSetChanged() => Changed?.Invoke(this, EventArgs.Empty);
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }

        public override Java.Lang.Object GetItem(int position) => new Java.Lang.String(this[position]?.ToString());
    }

    public class ArrayAdapter<T> : BaseAdapter<T>
    {
        private readonly Context context;
        private readonly int resource;
        private readonly List<T> items;

        public ArrayAdapter(Context context, int textViewResourceId, T[] objects)
        {
            this.context = context;
            resource = textViewResourceId;
            items = objects.ToList();
        }

        /// <summary>
        /// Empty here, so the drop-down layout is never kept; Android's ArrayAdapter stores it for
        /// the drop-down rows.
        /// </summary>
        public void SetDropDownViewResource(int resource) { }

        public override T this[int position] => items[position];
        public override int Count => items.Count;
        public override long GetItemId(int position) => position;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView ?? new LayoutInflater(context).Inflate(resource, null);
            // As on a phone, the row layout is the text view itself
            var text = view as TextView ?? throw new Java.Lang.Throwable("ArrayAdapter requires the resource ID to be a TextView");
            text.Text = items[position]?.ToString();
            return view;
        }
    }

    public class AdapterView : ViewGroup
    {
        private IListAdapter adapter;
        private List<View> rows;

        public AdapterView(Context context) : base(context) { }

        public event EventHandler<ItemClickEventArgs> ItemClick;
        public event EventHandler<ItemLongClickEventArgs> ItemLongClick;

        public IListAdapter Adapter
        {
            get => adapter;
            set
            {
                if (adapter != null) adapter.Changed -= OnChanged;
                adapter = value;
                if (adapter != null) adapter.Changed += OnChanged;
                rows = null;
                OnAdapterSet();
            }
        }

        protected virtual void OnAdapterSet() { }

        private void OnChanged(object sender, EventArgs e) => rows = null;

        // The rows, laid out from the adapter
        protected override IList<View> Children
        {
            get
            {
                // Every row is built at once and none is reused, since convertView is always null
                // here; Android builds only the rows on screen and recycles their views.
                if (rows == null)
                {
                    rows = new List<View>();
                    for (int i = 0; adapter != null && i < adapter.Count; i++)
                    {
                        View row = adapter.GetView(i, null, this);
                        row.Parent = this;
                        rows.Add(row);
                    }
                }
                return rows;
            }
        }

        /// <summary>
        /// Fixed at 0 here, since all rows count as laid out; Android gives the first row on
        /// screen.
        /// </summary>
        public int FirstVisiblePosition => 0;

        public bool PerformItemClick(View view, int position, long id)
        {
            if (ItemClick == null) return false;
            ItemClick(this, new ItemClickEventArgs(this, view, position, id));
            return true;
        }

        public bool PerformLongClick(int position)
        {
            if (ItemLongClick == null) return false;
            ItemLongClick(this, new ItemLongClickEventArgs(this, GetChildAt(position), position, position));
            return true;
        }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id)
            {
                Parent = parent;
                View = view;
                Position = position;
                Id = id;
            }

            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }

        public class ItemLongClickEventArgs : ItemClickEventArgs
        {
            public ItemLongClickEventArgs(AdapterView parent, View view, int position, long id) : base(parent, view, position, id) { }

            public bool Handled { get; set; }
        }

        public class ItemSelectedEventArgs : ItemClickEventArgs
        {
            public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id) : base(parent, view, position, id) { }
        }
    }

    public class ListView : AdapterView
    {
        public ListView(Context context) : base(context) { }

        public bool FastScrollEnabled { get; set; }
        public int ScrolledTo { get; private set; }
        /// <summary>
        /// Nothing fills this array, so Get gives false for every position. Android records the
        /// checks made under a choice mode and returns null when there is no choice mode.
        /// </summary>
        public Android.Util.SparseBooleanArray CheckedItemPositions { get; } = new Android.Util.SparseBooleanArray();

        /// <summary>
        /// Only records the position; the offset is ignored and nothing scrolls.
        /// </summary>
        public void SmoothScrollToPositionFromTop(int position, int offset) { ScrolledTo = position; }
    }

    // Selection as Android does it: ItemSelected comes later, from the main thread, when the selection has changed
    public class Spinner : AdapterView
    {
        private int selected = -1;
        private int reported = -1;

        public Spinner(Context context) : base(context) { }

        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        public int SelectedItemPosition => selected;
        public Java.Lang.Object SelectedItem => selected >= 0 ? Adapter?.GetItem(selected) : null;

        protected override void OnAdapterSet()
        {
            selected = Adapter != null && Adapter.Count > 0 ? 0 : -1;
            reported = -1;
            Report();
        }

        public void SetSelection(int position)
        {
            selected = position;
            Report();
        }

        private void Report()
        {
            Host.Post(() =>
            {
                if (selected == reported || selected < 0) return;
                reported = selected;
                ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, GetChildAt(selected), selected, selected));
            });
        }

        public override IEnumerable<View> Shown() => selected >= 0 && GetChildAt(selected) is View row ? new View[] { this }.Concat(row.Shown()) : new View[] { this };
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    public class Toast : Java.Lang.Object
    {
        private readonly string text;

        private Toast(string text) { this.text = text; }

        /// <summary>
        /// The duration is dropped, and Show only overwrites Host.LastToast with the text, so a
        /// second toast replaces the first instead of queuing behind it as on Android.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

        public void Show() { Host.LastToast = text; }
    }

    public class PopupMenu : Java.Lang.Object
    {
        private readonly Context context;

        /// <summary>
        /// The anchor is ignored, and Show only records the menu in Host.OpenPopup; no item is
        /// chosen until the driver calls Click.
        /// </summary>
        public PopupMenu(Context context, View anchor) { this.context = context; }

        public IMenu Menu { get; } = new Android.Views.Menu();
        public event EventHandler<MenuItemClickEventArgs> MenuItemClick;

        public void Inflate(int menuRes) => new MenuInflater(context).Inflate(menuRes, Menu);

        public void Show() { Host.OpenPopup = this; }

        // The user's tap on one of its items
        public void Click(int itemId)
        {
            Host.OpenPopup = null;
            MenuItemClick?.Invoke(this, new MenuItemClickEventArgs(Menu.FindItem(itemId)));
        }

        public class MenuItemClickEventArgs : EventArgs
        {
            public MenuItemClickEventArgs(IMenuItem item) { Item = item; }

            public IMenuItem Item { get; }
            public bool Handled { get; set; }
        }
    }
}

namespace Android.Util
{
    public class SparseBooleanArray : Java.Lang.Object
    {
        private readonly Dictionary<int, bool> values = new Dictionary<int, bool>();

        public bool Get(int key) => values.TryGetValue(key, out bool value) && value;
    }
}
