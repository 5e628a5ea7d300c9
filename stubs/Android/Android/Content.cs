// Stand-in for android.content and android.net: Intent, Bundle, Uri, ComponentName, dialog clicks, the clipboard.
using System;
using System.Collections.Generic;
using Android.OS;

namespace Android.Content
{
    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionMain = "android.intent.action.MAIN";

        public Intent() { }

        /// <summary>
        /// Unlike Android, where this constructor sets Component from the context's package and the
        /// class, the stub stores only the type and leaves Component null; Host starts activities
        /// by this type.
        /// </summary>
        public Intent(Context context, Type type) { Type = type; }

        public Intent(string action) { Action = action; }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public Type Type { get; }
        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public ComponentName Component { get; private set; }
        public Bundle Extras { get; } = new Bundle();

        public Intent SetComponent(ComponentName component)
        {
            Component = component;
            return this;
        }

        public Intent PutExtra(string name, string value) => Put(name, value);
        public Intent PutExtra(string name, int value) => Put(name, value);
        public Intent PutExtra(string name, bool value) => Put(name, value);
        public Intent PutExtra(string name, byte[] value) => Put(name, value);

        private Intent Put(string name, object value)
        {
            Extras.Values[name] = value;
            return this;
        }

        public string GetStringExtra(string name) => Extras.GetString(name);
        public byte[] GetByteArrayExtra(string name) => Extras.GetByteArray(name);
        public bool GetBooleanExtra(string name, bool defaultValue) => Extras.Values.TryGetValue(name, out object v) && v is bool b ? b : defaultValue;
        public int GetIntExtra(string name, int defaultValue) => Extras.Values.TryGetValue(name, out object v) && v is int i ? i : defaultValue;
    }

    public class ComponentName : Java.Lang.Object
    {
        public ComponentName(string package, string className)
        {
            PackageName = package;
            ClassName = className;
        }

        public string PackageName { get; }
        public string ClassName { get; }
    }

    public interface IDialogInterface
    {
        void Dismiss();
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }

        public int Which { get; }
    }

    public class ClipData : Java.Lang.Object
    {
        private ClipData(string label, string text)
        {
            Label = label;
            Text = text;
        }

        public string Label { get; }
        public string Text { get; }

        public static ClipData NewPlainText(string label, string text) => new ClipData(label, text);
    }

    public class ClipboardManager : Java.Lang.Object
    {
        internal static readonly ClipboardManager Instance = new ClipboardManager();

        public ClipData PrimaryClip { get; set; }
    }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public string GetString(string key) => Values.TryGetValue(key, out object v) ? v as string : null;
        public byte[] GetByteArray(string key) => Values.TryGetValue(key, out object v) ? v as byte[] : null;
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        private readonly string text;

        private Uri(string text) { this.text = text; }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public static Uri FromFile(Java.IO.File file) => new Uri("file://" + file.AbsolutePath);

        /// <summary>
        /// A scheme is found only before "://", so "mailto:a" gives null here, where Android gives
        /// "mailto".
        /// </summary>
        public string Scheme => text.Contains("://") ? text.Substring(0, text.IndexOf("://")) : null;

        public string Path => Scheme == null ? text : new System.Uri(text).LocalPath;

        public override string ToString() => text;
    }
}
