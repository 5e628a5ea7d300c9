// Stand-in for android.view: View, ViewGroup, LayoutInflater (reading the app's layout XML), menus and MenuInflater.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Runtime;
using StandIn;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    public class View : Java.Lang.Object
    {
        public View(Context context) { Context = context; }

        public Context Context { get; }
        public int Id { get; set; }
        public ViewStates Visibility { get; set; }
        public bool Enabled { get; set; } = true;
        public float Alpha { get; set; } = 1;
        public ViewGroup Parent { get; internal set; }
        public event EventHandler Click;

        public virtual bool PerformClick()
        {
            if (Click == null) return false;
            Click(this, EventArgs.Empty);
            return true;
        }

        public virtual View FindViewById(int id) => Id == id && id != 0 ? this : null;

        public T FindViewById<T>(int id) where T : View => FindViewById(id) as T;

        // The view and its descendants as a person sees them
        public virtual IEnumerable<View> Shown() { yield return this; }
    }

    public class ViewGroup : View
    {
        public ViewGroup(Context context) : base(context) { }

        protected readonly List<View> children = new List<View>();

        public virtual int ChildCount => Children.Count;

        public virtual View GetChildAt(int index) => index >= 0 && index < ChildCount ? Children[index] : null;

        protected virtual IList<View> Children => children;

        public void AddView(View child)
        {
            children.Add(child);
            child.Parent = this;
        }

        public override View FindViewById(int id) => base.FindViewById(id) ?? Children.Select(c => c.FindViewById(id)).FirstOrDefault(v => v != null);

        public override IEnumerable<View> Shown() => Visibility != ViewStates.Visible ? Enumerable.Empty<View>() : base.Shown().Concat(Children.SelectMany(c => c.Visibility == ViewStates.Visible ? c.Shown() : Enumerable.Empty<View>()));
    }

    public class ContextThemeWrapper : ContextWrapper
    {
    }

    public class LayoutInflater : Java.Lang.Object
    {
        private readonly Context context;

        public LayoutInflater(Context context) { this.context = context; }

        public View Inflate(int resource, ViewGroup root)
        {
            var builtIn = Android.Resource.Layout.Build(context, resource);
            if (builtIn != null) return builtIn;
            // Returns the inflated view even when root is given; Android's Inflate(int, ViewGroup)
            // returns root after attaching the view to it.
            View view = Create(AppResources.Xml("layout", "Layout", resource));
            root?.AddView(view);
            return view;
        }

        private View Create(XElement element)
        {
            string name = element.Name.LocalName;
            // Dotted names resolve only to types with a matching Register name in this stub's
            // assembly, and other names only to Android.Widget or Android.Views types, so the
            // app's custom views, include and merge throw here while Android inflates them.
            Type type = name.Contains('.')
                ? typeof(View).Assembly.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<RegisterAttribute>()?.Name == name.Replace('.', '/'))
                : typeof(View).Assembly.GetType("Android.Widget." + name) ?? typeof(View).Assembly.GetType("Android.Views." + name);
            if (type == null) throw new InflateException("Binary XML file: Error inflating class " + name);
            View view = (View)Activator.CreateInstance(type, context);
            // Only id, visibility, text, hint and checked are read; Android applies every other
            // attribute too, such as layout size and enabled.
            view.Id = AppResources.IdOf((string)element.Attribute(AppResources.AndroidNs + "id"));
            switch ((string)element.Attribute(AppResources.AndroidNs + "visibility"))
            {
                case "gone": view.Visibility = ViewStates.Gone; break;
                case "invisible": view.Visibility = ViewStates.Invisible; break;
            }
            if (view is Android.Widget.TextView text)
            {
                text.Text = AppResources.Text((string)element.Attribute(AppResources.AndroidNs + "text")) ?? "";
                text.Hint = AppResources.Text((string)element.Attribute(AppResources.AndroidNs + "hint"));
            }
            if (view is Android.Widget.CompoundButton button)
                button.Checked = (string)element.Attribute(AppResources.AndroidNs + "checked") == "true";
            if (view is ViewGroup group)
                foreach (XElement child in element.Elements())
                    group.AddView(Create(child));
            return view;
        }
    }

    public class InflateException : Java.Lang.Throwable
    {
        public InflateException(string message) : base(message) { }
    }

    public interface IMenuItem
    {
        int ItemId { get; }
        string TitleFormatted { get; }
        bool IsChecked { get; }
        ISubMenu SubMenu { get; }
        IMenuItem SetChecked(bool isChecked);
        IMenuItem SetTitle(string title);
    }

    public interface IMenu
    {
        IMenuItem FindItem(int id);
    }

    public interface ISubMenu : IMenu
    {
    }

    public class Menu : Java.Lang.Object, ISubMenu
    {
        internal readonly List<MenuItem> Items = new List<MenuItem>();

        public IMenuItem FindItem(int id) => Items.Select(i => i.ItemId == id ? i : i.SubMenu?.FindItem(id)).FirstOrDefault(i => i != null);
    }

    public class MenuItem : Java.Lang.Object, IMenuItem
    {
        public int ItemId { get; internal set; }
        public string TitleFormatted { get; internal set; }
        public bool IsChecked { get; internal set; }
        public ISubMenu SubMenu { get; internal set; }

        public IMenuItem SetChecked(bool isChecked)
        {
            IsChecked = isChecked;
            return this;
        }

        public IMenuItem SetTitle(string title)
        {
            TitleFormatted = title;
            return this;
        }

        public override string ToString() => TitleFormatted;
    }

    public class MenuInflater : Java.Lang.Object
    {
        public MenuInflater(Context context) { }

        public void Inflate(int menuRes, IMenu menu)
        {
            Fill(AppResources.Xml("menu", "Menu", menuRes), (Menu)menu);
        }

        private static void Fill(XElement element, Menu menu)
        {
            foreach (XElement child in element.Elements())
            {
                // Groups are flattened into the menu, and item attributes beyond id, title and
                // checked are not read, where Android keeps group ids and attributes such as
                // visible and enabled.
                if (child.Name.LocalName == "group")
                {
                    Fill(child, menu);
                    continue;
                }
                var item = new MenuItem
                {
                    ItemId = AppResources.IdOf((string)child.Attribute(AppResources.AndroidNs + "id")),
                    TitleFormatted = AppResources.Text((string)child.Attribute(AppResources.AndroidNs + "title")),
                    IsChecked = (string)child.Attribute(AppResources.AndroidNs + "checked") == "true"
                };
                XElement sub = child.Element("menu");
                if (sub != null)
                {
                    var subMenu = new Menu();
                    Fill(sub, subMenu);
                    item.SubMenu = subMenu;
                }
                menu.Items.Add(item);
            }
        }
    }
}
