// Stand-in for the phone that hosts the app: the device folder, the main thread and its queue, the activity stack.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Views;

namespace StandIn
{
    public static class Host
    {
        public static string DeviceDir { get; private set; }
        public static string PackageName => Manifest.Package;
        internal static Thread MainThread;
        private static BlockingCollection<Action> queue = new BlockingCollection<Action>();
        private static int pendingOperations;
        private static int baselineBusy;
        internal static int Generation;

        internal static readonly List<Activity> Stack = new List<Activity>();
        public static Activity Top => Stack.LastOrDefault();
        internal static readonly List<Dialog> Dialogs = new List<Dialog>();
        public static Dialog OpenDialog => Dialogs.LastOrDefault();
        public static Android.Widget.PopupMenu OpenPopup { get; internal set; }
        public static string LastToast { get; internal set; }
        public static List<Intent> OutsideIntents { get; } = new List<Intent>();

        // The folder all the app writes lives in: CYVAREX_DEVICE, else a folder under the temp dir
        public static void UseDevice(string dir = null)
        {
            DeviceDir = Path.GetFullPath(dir ?? Environment.GetEnvironmentVariable("CYVAREX_DEVICE") ?? Path.Combine(Path.GetTempPath(), "cyvarex-device"));
            Directory.CreateDirectory(DeviceDir);
            Restart();
            OutsideIntents.Clear();
            Plugin.InAppBilling.Store.Reset();
            Android.Gms.Ads.InterstitialAd.Shown = 0;
            Application.Context = new Application();
        }

        // A new process of the app on the same device: what ran before runs no more
        private static void Restart()
        {
            queue = new BlockingCollection<Action>();
            Generation++;
            pendingOperations = 0;
            // The lowest of five samples taken 2 ms apart counts as what a fresh process keeps
            // busy, so RunUntilIdle counts only the app's extra work.
            baselineBusy = Enumerable.Range(0, 5).Min(i =>
            {
                Thread.Sleep(2);
                return BusyThreads();
            });
            Stack.Clear();
            Dialogs.Clear();
            OpenPopup = null;
            LastToast = null;
        }

        internal static void EnsureDevice()
        {
            if (DeviceDir == null) UseDevice();
        }

        // The start: the app's MainLauncher activity, with an ACTION_VIEW intent for the file when one is given
        public static Activity Launch(Assembly app, string file = null)
        {
            EnsureDevice();
            if (Stack.Count > 0) Restart();
            MainThread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(new MainContext());
            Type main = app.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            var intent = new Intent(Application.Context, main) { Action = file == null ? Intent.ActionMain : Intent.ActionView };
            if (file != null) intent.Data = Android.Net.Uri.FromFile(new Java.IO.File(Path.GetFullPath(file)));
            Start(null, intent, -1);
            RunUntilIdle();
            return Top;
        }

        internal static void Start(Activity caller, Intent intent, int requestCode)
        {
            if (!OnMainThread)
            {
                Post(() => Start(caller, intent, requestCode));
                return;
            }
            // Intents not built from an activity type are only recorded in OutsideIntents; Android
            // would resolve them by action and data and throw ActivityNotFoundException when
            // nothing matches.
            if (intent.Type == null || !typeof(Activity).IsAssignableFrom(intent.Type))
            {
                OutsideIntents.Add(intent);
                return;
            }
            var activity = (Activity)Activator.CreateInstance(intent.Type);
            activity.Generation = Generation;
            activity.Intent = intent;
            activity.Title = intent.Type.GetCustomAttribute<ActivityAttribute>()?.Label;
            activity.Caller = caller;
            activity.RequestCode = requestCode;
            Activity below = Top;
            below?.Pause();
            Stack.Add(activity);
            activity.Create();
            activity.Start();
            activity.Resume();
            below?.Stop();
        }

        internal static void Finish(Activity activity)
        {
            if (!OnMainThread)
            {
                Post(() => Finish(activity));
                return;
            }
            if (activity.IsFinishing) return;
            activity.IsFinishing = true;
            bool wasTop = activity == Top;
            if (wasTop) activity.Pause();
            Stack.Remove(activity);
            Dialogs.RemoveAll(d => d.Context == activity);
            if (wasTop && Top != null)
            {
                if (activity.RequestCode >= 0 && activity.Caller == Top)
                    Top.ActivityResult(activity.RequestCode, activity.ResultCode, activity.ResultData);
                Top.Start();
                Top.Resume();
            }
            activity.Stop();
            activity.Destroy();
        }

        // The options menu as the user opens it, then the tap on one of its items
        public static IMenu Menu(Activity activity = null)
        {
            activity ??= Top;
            if (activity.OptionsMenu == null)
            {
                activity.OptionsMenu = new Menu();
                activity.OnCreateOptionsMenu(activity.OptionsMenu);
                RunUntilIdle();
            }
            activity.OnPrepareOptionsMenu(activity.OptionsMenu);
            return activity.OptionsMenu;
        }

        public static bool SelectMenuItem(int itemId)
        {
            Activity activity = Top;
            IMenuItem item = Menu(activity).FindItem(itemId) ?? throw new ArgumentException($"The menu has no item 0x{itemId:x}");
            bool handled = activity.OnOptionsItemSelected(item);
            RunUntilIdle();
            return handled;
        }

        // Permissions the user has granted, kept in the device folder
        private static string PermissionsFile => Path.Combine(DeviceDir, "permissions");

        internal static bool IsGranted(string permission) => File.Exists(PermissionsFile) && File.ReadAllLines(PermissionsFile).Contains(permission);

        internal static void Grant(string[] permissions) => File.AppendAllLines(PermissionsFile, permissions.Where(p => !IsGranted(p)));

        // What the screen shows: the activity's title, its visible texts and list rows, the open dialog, the last toast
        public static string Screen()
        {
            var lines = new List<string>();
            Activity top = Top;
            if (top != null)
            {
                lines.Add("== " + (top.Title ?? top.GetType().Name) + " ==");
                if (top.ContentView != null) Describe(top.ContentView, lines);
            }
            if (OpenDialog != null)
            {
                lines.Add("-- dialog --");
                lines.AddRange(OpenDialog.Texts());
            }
            if (LastToast != null) lines.Add("-- toast: " + LastToast);
            return string.Join(System.Environment.NewLine, lines);
        }

        private static void Describe(View view, List<string> lines)
        {
            if (view.Visibility != ViewStates.Visible) return;
            if (view is Android.Widget.ListView list)
            {
                for (int i = 0; i < list.ChildCount; i++)
                    lines.Add("  " + string.Join(" | ", list.GetChildAt(i).Shown().Select(TextOf).Where(t => !string.IsNullOrEmpty(t))));
                return;
            }
            string text = TextOf(view);
            if (!string.IsNullOrEmpty(text)) lines.Add(text);
            if (view is ViewGroup group && !(view is Android.Widget.Spinner))
                for (int i = 0; i < group.ChildCount; i++) Describe(group.GetChildAt(i), lines);
        }

        internal static string TextOf(View view)
        {
            switch (view)
            {
                case Android.Widget.CompoundButton box: return (box.Checked ? "[x] " : "[ ] ") + box.Text;
                case Android.Widget.TextView text: return string.IsNullOrEmpty(text.Text) ? null : text.Text;
                case Android.Widget.Spinner spinner: return spinner.SelectedItem?.ToString();
                default: return null;
            }
        }

        internal static bool OnMainThread => Thread.CurrentThread == MainThread;

        public static void Post(Action action)
        {
            // Posted work waits until RunUntilIdle or RunFor drains the queue on the calling
            // thread, unlike a phone's main looper, which runs on its own.
            queue.Add(action);
        }

        internal static void OperationStarted() => Interlocked.Increment(ref pendingOperations);
        internal static void OperationCompleted() => Interlocked.Decrement(ref pendingOperations);

        // Runs the main thread's queue until it and the background work it waits on are idle; false when the time ran out
        public static bool RunUntilIdle(int timeoutMs = 60000)
        {
            var watch = Stopwatch.StartNew();
            int quiet = 0;
            while (watch.ElapsedMilliseconds < timeoutMs)
            {
                while (queue.TryTake(out Action action)) Run(action);
                // Timers that only post a short item now and then do not keep the app busy
                if (BusyThreads() <= baselineBusy && pendingOperations <= 0 && ThreadPool.PendingWorkItemCount == 0 && queue.Count == 0)
                    quiet++;
                else
                    quiet = 0;
                // The queue is idle only after five checks in a row find no pool threads busy
                // beyond the baseline, no pending operations and an empty queue; the 5 ms TryTake
                // wait below spaces those checks.
                if (quiet >= 5) return true;
                if (queue.TryTake(out Action next, 5)) Run(next);
            }
            return false;
        }

        // Thread-pool threads at work; the app's background work shows as more than the baseline of a fresh device
        private static int BusyThreads()
        {
            ThreadPool.GetAvailableThreads(out int available, out _);
            ThreadPool.GetMaxThreads(out int max, out _);
            return max - available;
        }

        // Runs the main thread's queue for a while, as time passes on a phone
        public static void RunFor(int ms)
        {
            var watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < ms)
            {
                if (queue.TryTake(out Action action, 5)) Run(action);
            }
        }

        private static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                var handler = Java.Lang.Thread.DefaultUncaughtExceptionHandler;
                // With no Java default handler set, the exception escapes to the caller of
                // RunUntilIdle or RunFor; on Android an uncaught exception ends the process.
                if (handler == null) throw;
                handler.UncaughtException(Java.Lang.Thread.CurrentThread(), new Java.Lang.Throwable(e));
            }
        }

        private class MainContext : SynchronizationContext
        {
            private readonly int generation = Generation;

            public override void Post(SendOrPostCallback d, object state)
            {
                // Work posted through the context of an earlier launch is dropped, as a killed
                // process would run it no more.
                if (generation == Generation) Host.Post(() => d(state));
            }

            public override void Send(SendOrPostCallback d, object state) => d(state);
            public override void OperationStarted()
            {
                if (generation == Generation) Host.OperationStarted();
            }

            public override void OperationCompleted()
            {
                if (generation == Generation) Host.OperationCompleted();
            }
            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
