// Stand-in for android.app and AndroidX AppCompat: Activity and its lifecycle, dialogs, the action bar, the attributes the app carries.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using StandIn;

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        FirstUser = 1,
        Ok = -1
    }

    public class Activity : ContextThemeWrapper
    {
        internal Activity Caller;
        internal int RequestCode = -1;
        internal Result ResultCode = Result.Canceled;
        internal Intent ResultData;
        internal Menu OptionsMenu;
        internal int Generation;

        public Intent Intent { get; set; }
        public string Title { get; set; }
        public bool IsFinishing { get; internal set; }
        public View ContentView { get; private set; }
        public LayoutInflater LayoutInflater => new LayoutInflater(this);
        public MenuInflater MenuInflater => new MenuInflater(this);

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnBackPressed() => Finish();
        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;
        public virtual bool OnPrepareOptionsMenu(IMenu menu) => true;
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }

        /// <summary>
        /// A null Bundle is always passed, so OnCreate here never sees saved state; Android passes
        /// the state saved before an activity is re-created.
        /// </summary>
        internal void Create() => OnCreate(null);
        internal void Start() => OnStart();
        internal void Resume() => OnResume();
        internal void Pause() => OnPause();
        internal void Stop() => OnStop();
        internal void Destroy() => OnDestroy();
        internal void ActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);

        public void SetContentView(int layoutResID) { ContentView = LayoutInflater.Inflate(layoutResID, null); }

        public void SetContentView(View view) { ContentView = view; }

        public View FindViewById(int id) => ContentView?.FindViewById(id);

        public T FindViewById<T>(int id) where T : View => FindViewById(id) as T;

        public void RunOnUiThread(Action action)
        {
            // A killed process runs nothing more
            if (Generation != Host.Generation) return;
            if (Host.OnMainThread) action();
            else Host.Post(action);
        }

        public void StartActivity(Intent intent) => Host.Start(this, intent, -1);

        public void StartActivityForResult(Intent intent, int requestCode) => Host.Start(this, intent, requestCode);

        public void SetResult(Result resultCode, Intent data)
        {
            ResultCode = resultCode;
            ResultData = data;
        }

        public void Finish() => Host.Finish(this);

        public Permission CheckSelfPermission(string permission) => Host.IsGranted(permission) ? Permission.Granted : Permission.Denied;

        // Answered as a user who taps Allow
        public void RequestPermissions(string[] permissions, int requestCode)
        {
            Host.Post(() =>
            {
                Host.Grant(permissions);
                OnRequestPermissionsResult(requestCode, permissions, permissions.Select(p => Permission.Granted).ToArray());
            });
        }

        /// <summary>
        /// Only "clipboard" yields a service here, and every other name gives null, while Android
        /// returns its other system services, such as the layout inflater, by name.
        /// </summary>
        public Java.Lang.Object GetSystemService(string name) => name == ClipboardService ? ClipboardManager.Instance : null;

        public const string ClipboardService = "clipboard";
    }

    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        public Dialog(Context context) { Context = context; }

        public Context Context { get; }
        public bool IsShowing => Host.Dialogs.Contains(this);
        public event EventHandler DismissEvent;

        public void Show()
        {
            if (!IsShowing) Host.Dialogs.Add(this);
        }

        public void Dismiss()
        {
            if (Disposed) throw new ObjectDisposedException(GetType().FullName);
            if (Host.Dialogs.Remove(this)) DismissEvent?.Invoke(this, EventArgs.Empty);
        }

        public void SetCancelable(bool flag) { Cancelable = flag; }

        public bool Cancelable { get; private set; } = true;

        public virtual IEnumerable<string> Texts() => Enumerable.Empty<string>();
    }

    public class AlertDialog : Dialog
    {
        internal readonly Dictionary<int, (string text, EventHandler<DialogClickEventArgs> handler, Button button)> Buttons = new Dictionary<int, (string, EventHandler<DialogClickEventArgs>, Button)>();

        public AlertDialog(Context context) : base(context) { }

        public string Title { get; internal set; }
        public string Message { get; internal set; }
        public View View { get; internal set; }

        internal void SetButton(int which, string text, EventHandler<DialogClickEventArgs> handler)
        {
            var button = new Button(Context) { Text = text };
            button.Click += (s, e) =>
            {
                handler?.Invoke(this, new DialogClickEventArgs(which));
                Dismiss();
            };
            Buttons[which] = (text, handler, button);
        }

        public Button GetButton(int whichButton) => Buttons.TryGetValue(whichButton, out var b) ? b.button : null;

        public override IEnumerable<string> Texts()
        {
            if (Title != null) yield return Title;
            if (Message != null) yield return Message;
            foreach (string text in View?.Shown().Select(Host.TextOf).Where(t => t != null) ?? Enumerable.Empty<string>()) yield return text;
            foreach (var button in Buttons.OrderByDescending(b => b.Key)) yield return "[" + button.Value.text + "]";
        }

        public class Builder : AlertDialogBuilder<Builder, AlertDialog>
        {
            public Builder(Context context) : base(context, c => new AlertDialog(c)) { }
        }
    }

    public enum ProgressDialogStyle
    {
        Spinner = 0,
        Horizontal = 1
    }

    public class ProgressDialog : AlertDialog
    {
        public ProgressDialog(Context context) : base(context) { }

        public bool Indeterminate { get; set; }

        /// <summary>
        /// The style is dropped and no bar of either kind is drawn or tracked, while Android
        /// switches between a spinning wheel and a horizontal bar.
        /// </summary>
        public void SetProgressStyle(ProgressDialogStyle style) { }

        public void SetMessage(string message) { Message = message; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public string Icon { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public string Theme { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }

        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataMimeType { get; set; }
        public string DataScheme { get; set; }
        public string DataHost { get; set; }
        public string[] DataPathPatterns { get; set; }
    }
}

namespace Android.Content
{
    public enum DialogButtonType
    {
        Positive = -1,
        Negative = -2,
        Neutral = -3
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }
}

namespace StandIn
{
    public class AlertDialogBuilder<TBuilder, TDialog> : Java.Lang.Object where TBuilder : AlertDialogBuilder<TBuilder, TDialog> where TDialog : Android.App.AlertDialog
    {
        private readonly TDialog dialog;

        protected AlertDialogBuilder(Context context, Func<Context, TDialog> make) { dialog = make(context); }

        private TBuilder Self(Action action)
        {
            action();
            return (TBuilder)this;
        }

        public TBuilder SetTitle(string title) => Self(() => dialog.Title = title);
        public TBuilder SetMessage(string message) => Self(() => dialog.Message = message);
        public TBuilder SetView(View view) => Self(() => dialog.View = view);
        public TBuilder SetCancelable(bool cancelable) => Self(() => dialog.SetCancelable(cancelable));
        public TBuilder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => Self(() => dialog.SetButton((int)DialogButtonType.Positive, text, handler));
        public TBuilder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => Self(() => dialog.SetButton((int)DialogButtonType.Negative, text, handler));
        public TBuilder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) => Self(() => dialog.SetButton((int)DialogButtonType.Neutral, text, handler));

        /// <summary>
        /// Every Create returns the one dialog made in the constructor, so changes made through the
        /// builder afterwards still reach it; the Android builder makes a new dialog on each call.
        /// </summary>
        public TDialog Create() => dialog;

        public TDialog Show()
        {
            dialog.Show();
            return dialog;
        }
    }
}

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : Android.App.Activity
    {
        /// <summary>
        /// Never null here; on Android the support action bar is null when the activity's theme has
        /// none.
        /// </summary>
        public ActionBar SupportActionBar { get; } = new ActionBar();
    }

    /// <summary>
    /// Only the subtitle is kept, and setting it draws nothing, unlike the Android action bar,
    /// which shows it under the title.
    /// </summary>
    public class ActionBar : Java.Lang.Object
    {
        public string Subtitle { get; set; }
    }

    public class AlertDialog : Android.App.AlertDialog
    {
        public AlertDialog(Context context) : base(context) { }

        public new class Builder : AlertDialogBuilder<Builder, AlertDialog>
        {
            public Builder(Context context) : base(context, c => new AlertDialog(c)) { }
        }
    }
}
