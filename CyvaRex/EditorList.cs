/*
 * Loads the subtitle file named in the starting intent, lists its events, and lets the user edit
 * single lines and the script header through dialogs. It can also play a chosen video in ExoPlayer
 * and draw the active events as a bitmap over it. A System.Timers timer ticks once per video
 * frame; it refreshes the position label and, during playback, calls UpdateSubtitleLine.
 * UpdateSubtitleLine finds the active event indices on a worker task, highlights and scrolls to
 * the matching row on the UI thread, and renders the overlay through AssFrameRenderer. Menu
 * actions start pickers and editors whose request codes OnActivityResult dispatches on. Pause and
 * resume rebuild the player from the stored URI, position and play flag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Net;
using Android.OS;
using AndroidX.AppCompat.App;
using Android.Views;
using Android.Widget;
using CyvaRex.Extensions;
using CyvaRex.Helpers;
using CyvaRex.Serialization;
using CyvaRex.Subtitle;
using CyvaRex.Subtitle.Renderer;
using CyvaRex.Subtitle.Writer;
using Compass.FilePicker;
using Com.Google.Android.Exoplayer2;
using Com.Google.Android.Exoplayer2.Source;
using Com.Google.Android.Exoplayer2.Trackselection;
using Com.Google.Android.Exoplayer2.Upstream;
using Timer = System.Timers.Timer;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;
using Uri = Android.Net.Uri;
using CheckBox = Android.Widget.CheckBox;
using ListView = Android.Widget.ListView;
using SparseBooleanArray = Android.Util.SparseBooleanArray;
using MediaExtractor = Android.Media.MediaExtractor;
using MediaFormat = Android.Media.MediaFormat;

namespace CyvaRex
{
    [Activity(Label = "Obreza Subtitle Editor", Icon = "@mipmap/ic_launcher",
        ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class EditorList : AppCompatActivity, IInterstitialAdDisplayer, IPersistentLicenseData
    {
        private ListView _listView;
        /// <summary>
        /// Backing field for InterstitialAd; it is only assigned in OnCreate when the session is
        /// not licensed.
        /// </summary>
        private Android.Gms.Ads.InterstitialAd interstitialAd;
        private Com.Google.Android.Exoplayer2.UI.PlayerView _videoView;
        private SimpleExoPlayer exoPlayer;
        /// <summary>
        /// Overlay image that receives each rendered subtitle bitmap; it is set to a transparent
        /// color when no event is active or after an out-of-memory failure.
        /// </summary>
        private ImageView _subtitleRenderer;
        /// <summary>
        /// Path read from the "subtitleFile" intent extra; plain saves write here and the file
        /// history records it.
        /// </summary>
        private string _path;

        /// <summary>
        /// Fires every 1000 / frame rate milliseconds, e.g. about 33.3 ms at 30 fps;
        /// GetVideoMetadata resets the interval for each opened video.
        /// </summary>
        private Timer videoRenderTimer;
        /// <summary>
        /// Only seeds the timer's first interval, before any video has been probed.
        /// </summary>
        private double videoFramerate = 30d;
        /// <summary>
        /// Filled by GetVideoMetadata; the frame-step buttons take their step size from its
        /// FrameRate.
        /// </summary>
        private (int Width, int Height, double FrameRate) videoMetadata;

        /// <summary>
        /// Menu toggle; when true, UpdateSubtitleLine scrolls the list so the active event is at
        /// the top.
        /// </summary>
        private bool scrollThroughList = true;
        /// <summary>
        /// Set by the menu toggle and also forced to true after an OutOfMemoryError during
        /// rendering; while true, highlighting continues but no bitmap is drawn.
        /// </summary>
        private bool forceNotRenderSubtitle;
        /// <summary>
        /// Maximum events the renderer draws per frame, where 0 means no limit; it is passed
        /// straight to AssFrameRenderer.Render.
        /// </summary>
        private int elementsLimit;

        /// <summary>
        /// When this container is Gone, UpdateSubtitleLine skips rendering entirely.
        /// </summary>
        private FrameLayout videoContainer;

        /// <summary>
        /// Interval is the autosave setting in minutes converted to milliseconds; it is only
        /// started when that setting is non-zero.
        /// </summary>
        private Timer autosaveTimer;
        /// <summary>
        /// Refreshes the "Last saved N minutes ago" subtitle every 10 seconds, whatever the
        /// autosave setting is.
        /// </summary>
        private Timer autosaveLastTimer;
        /// <summary>
        /// Set in OnPause when a player exists and consumed in OnResume, which then rebuilds the
        /// player.
        /// </summary>
        private bool isToPause;

        /// <summary>
        /// MinValue means no manual save yet, so the periodic refresh leaves the "Not saved yet"
        /// text alone.
        /// </summary>
        private DateTime lastSavedTime = DateTime.MinValue;

        private SubtitleListAdapter Adapter { get; set; }
        /// <summary>
        /// Reads through the adapter, so it is null until OnCreate creates the adapter, and every
        /// edit here changes the adapter's own data.
        /// </summary>
        private SubtitleData SubtitleData => Adapter?.Data;

        /// <summary>
        /// Row view whose timecodes were last highlighted, remembered so they can be reset to the
        /// default color when the highlight moves.
        /// </summary>
        private View _lastItem;
        /// <summary>
        /// Indices drawn on the previous update; the initial {-1} means nothing active, and a
        /// SequenceEqual match lets UpdateSubtitleLine skip re-rendering.
        /// </summary>
        private int[] oldIndices = { -1 };
        private AssFrameRenderer assRenderer;
        /// <summary>
        /// URI of the last prepared video; a non-null value means a video is loaded, which lets
        /// resume reload it and a styles edit trigger a forced re-render.
        /// </summary>
        private Uri beforePauseUri;
        /// <summary>
        /// Play-when-ready flag saved in OnPause and restored when the player is rebuilt on resume.
        /// </summary>
        private bool prevPlayWhenReady = true;
        /// <summary>
        /// Kept so the previous listener can be removed from the time bar before a rebuilt player
        /// adds a new one.
        /// </summary>
        private ScrubListener scrubListener;

        /// <summary>
        /// Position and window index saved in OnPause, used by InitializeExoPlayer(true) to seek
        /// the rebuilt player back.
        /// </summary>
        private long prevCurrentPosition;
        private int prevCurrentWindowIndex;

        public Android.Gms.Ads.InterstitialAd InterstitialAd
        {
            get => interstitialAd;
            set => interstitialAd = value;
        }

        /// <summary>
        /// Read from the "isLicensed" intent extra; it selects the ad-free layout, suppresses
        /// interstitials and is forwarded to the styles editor.
        /// </summary>
        public bool IsLicensed { get; set; }

        /// <summary>
        /// Runs in order: parse the file behind a modal spinner, record it in history, patch empty
        /// files, pick the layout, bind the list adapter, build the player and renderer, then start
        /// the frame, autosave and label timers and hook list clicks. Because of the await, the
        /// layout is set only after parsing finishes.
        /// </summary>
        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Installs TopExceptionHandler as the default Java uncaught-exception handler for
            // every thread of the process.
            Java.Lang.Thread.DefaultUncaughtExceptionHandler = new TopExceptionHandler(this);

            // Non-cancelable spinner that blocks interaction until parsing finishes or fails.
            var progress = new ProgressDialog(this)
            {
                Indeterminate = true
            };

            progress.SetProgressStyle(ProgressDialogStyle.Spinner);
            progress.SetMessage("Parsing subtitle...");
            progress.SetCancelable(false);
            progress.Show();

            SubtitleData subtitleData;

            try
            {
                // A missing extra or any parse failure lands in the catch, which returns before a
                // layout is set, so nothing below runs.
                _path = Intent.Extras.GetString("subtitleFile");
                Title = System.IO.Path.GetFileName(_path);

                // The await frees the UI thread while the file is parsed; OnCreate continues after
                // parsing completes.
                subtitleData = await SubtitleHelper.ParseSubtitle(_path);

                progress.Dismiss();
            }
            catch (Exception ex)
            {
                progress.Dismiss();
                AndroidHelper.ErrorBox(this, ex, true);
                return;
            }

            // History is updated only after a successful parse.
            UpdateFileHistory();

            // An empty file gets one blank dialogue event so the list always has a row to tap and
            // edit.
            if (subtitleData.Items.Count <= 0)
            {
                subtitleData.Items.Add(new SubtitleItem
                {
                    StartTime = 0,
                    EndTime = 0,
                    Text = "",
                    StyleName = "",
                    EventType = EventType.Dialogue,
                    Name = "",
                    Effect = "",
                    MarginL = 0,
                    MarginR = 0,
                    MarginV = 0
                });
            }
            else if (subtitleData.Items.Count >= 100)
            {
                // Only files with at least 100 events are checked; the warning fires when the
                // first quartile of event durations, as computed by FirstQuartile, is below 1000
                // ms.
                var durationList = new List<double>();

                foreach (var item in subtitleData.Items)
                {
                    durationList.Add(item.EndTime - item.StartTime);
                }

                // Durations are EndTime minus StartTime, so an event from 5000 to 5600 contributes
                // 600 ms.
                if (durationList.ToArray().FirstQuartile() < 1000)
                {
                    AndroidHelper.MessageBox(this, "Warning", "We found out that the event duration in the 1st quartile (25th percentile) is under 1000 milliseconds. " +
                                                              "This means that a large number of events in your subtitle file are going to be rendered rapidly. This could cause system " +
                                                              "instability and crash due to either running out of memory or the application being unable to keep up with the rendering process.\r\n\r\n" +
                                                              "Due to compatibility issues, Obreza Subtitle Editor utilizes Android's APIs to render bitmaps instead of using the libass library " +
                                                              "which is used in many desktop applications. This makes the application's rendering process less efficient compared to using libass and this " +
                                                              "also means that not all features of the ASS standard can be implemented.\r\n\r\n" +
                                                              "If your subtitle file has karaoke events then we recommend removing them since they are very resource-intensive and the application will not be able to " +
                                                              "properly render them anyway.\r\n\r\n" +
                                                              "If you proceed to render multiple events during a short period of time, the application will try to prioritize system stability first. This will cause the renderer to skip some frames and/or cause some UI glitches.\r\n\r\n" +
                                                              "You can disable subtitle rendering altogether or limit the amount of events per frame to improve performance and stability by going to the Performance section of the menu.");
                }
            }

            // Chosen after parsing because it decides which layout is inflated and whether ads
            // load.
            IsLicensed = Intent.GetBooleanExtra("isLicensed", false);

            if (IsLicensed)
            {
                SetContentView(Resource.Layout.EditorListLayoutNoAds);
            }
            else
            {
                SetContentView(Resource.Layout.EditorListLayout);

                var adView = FindViewById<Android.Gms.Ads.AdView>(Resource.Id.editorAdView);
                var adRequest = new Android.Gms.Ads.AdRequest.Builder();

                adView.LoadAd(adRequest.Build());

                // Loaded now so it is ready when a save, import or editor result calls Show later.
                InterstitialAd = new Android.Gms.Ads.InterstitialAd(this) {AdUnitId = "ca-app-pub-XXXXXXXXXXXXXXXX/XXXXXXXXXX"};
                Android.Gms.Ads.AdRequest.Builder interstitialadRequest = new Android.Gms.Ads.AdRequest.Builder();
                InterstitialAd.LoadAd(interstitialadRequest.Build());
                // Later code casts AdListener back to Helpers.AdListener to call Show, so the
                // listener must stay of this type.
                InterstitialAd.AdListener = new Helpers.AdListener(this);
            }

            _listView = FindViewById<ListView>(Resource.Id.listView1);

            _listView.FastScrollEnabled = true;

            // The adapter holds the parsed data, so later edits must call NotifyDataSetChanged for
            // the rows to redraw.
            Adapter = new SubtitleListAdapter(this, subtitleData);
            _listView.Adapter = Adapter;
            videoContainer = FindViewById<FrameLayout>(Resource.Id.exoPlayerContainer);

            // Creates the player and binds the frame buttons and overlay view before the render
            // timer can tick.
            InitializeExoPlayer();

            // Starts with no active index; UpdateSubtitleLine assigns Indices before every Render
            // call.
            assRenderer = new AssFrameRenderer(new[] {-1}, SubtitleData);

            // Captured by the timer callback and looked up lazily, because the player's control
            // view may not yet contain this label; once found, it is cached.
            TextView positionView = null;

            videoRenderTimer = new Timer { Interval = 1000d / videoFramerate };
            // Elapsed runs on a thread-pool thread, so the label update and subtitle refresh are
            // posted to the UI thread.
            videoRenderTimer.Elapsed += (a, b) =>
            {
                if (exoPlayer != null)
                {
                    RunOnUiThread(() =>
                    {
                        if (positionView != null)
                        {
                            positionView.Text = AssWriter.GetTimecodeString((int) exoPlayer.CurrentPosition);
                        }
                        else
                        {
                            positionView = FindViewById<TextView>(Resource.Id.exoPlaybackPosition);

                            if (positionView != null)
                            {
                                positionView.Text = AssWriter.GetTimecodeString((int) exoPlayer.CurrentPosition);
                            }
                        }

                        // The refresh runs only while actually playing and ready; seeks and frame
                        // steps call UpdateSubtitleLine themselves.
                        if (exoPlayer.IsPlaying && exoPlayer.PlaybackState == Player.StateReady)
                        {
                            UpdateSubtitleLine();
                        }
                    });
                }
            };
            videoRenderTimer.Start();

            //Start user-specified autosave interval
            var autosaveInterval = Settings.AutosaveInterval;

            autosaveTimer = new Timer();
            // Re-reads the setting on each tick, so a zero setting skips the save even if the
            // timer is still running.
            autosaveTimer.Elapsed += (a, b) =>
            {
                if (Settings.AutosaveInterval != 0)
                {
                    Autosave();
                }
            };

            if (autosaveInterval != 0)
            {
                // Minutes to milliseconds, e.g. 5 gives 5 * 60 * 1000 = 300000 ms.
                autosaveTimer.Interval = autosaveInterval * 60 * 1000;
                autosaveTimer.Start();
            }

            // Runs every 10 s to keep the elapsed-minutes label current.
            autosaveLastTimer = new Timer();
            autosaveLastTimer.Interval = 10000d;
            autosaveLastTimer.Elapsed += (a, b) =>
            {
                RunOnUiThread(() =>
                {
                    UpdateLastSavedText();
                });
            };
            autosaveLastTimer.Start();

            if (SupportActionBar != null)
            {
                // Stays until a manual save stamps lastSavedTime.
                SupportActionBar.Subtitle = "Not saved yet";
            }

            // Long press opens a popup whose only handled action copies the event text; any other
            // item returns without effect.
            _listView.ItemLongClick += (sender, e) =>
            {
                var popup = new PopupMenu(this, e.View);
                popup.Inflate(Resource.Menu.line_item_long_pressed_menu);
                EventHandler<Android.Widget.PopupMenu.MenuItemClickEventArgs> onMenuItemClick = null;
                onMenuItemClick = (p, q) =>
                {
                    // Detaches itself on first use, so the handler runs at most once for this
                    // popup.
                    popup.MenuItemClick -= onMenuItemClick;

                    switch (q.Item.ItemId)
                    {
                        case Resource.Id.miCopyText:
                            var clipboard = (ClipboardManager) GetSystemService(ClipboardService);
                            // Copies the Text of the long-pressed event under the clip label
                            // "Subtitle Text".
                            clipboard.PrimaryClip = ClipData.NewPlainText("Subtitle Text", SubtitleData.Items[e.Position].Text);
                            break;
                        default:
                            return;
                    }
                };

                popup.MenuItemClick += onMenuItemClick;

                popup.Show();
            };

            // Tapping a row first seeks the video to that event's start, then opens its edit
            // dialog.
            _listView.ItemClick += (sender, e) =>
            {
                SeekVideo(e.Position);
                SubtitleItemDialog(e.Position);
            };
        }

        /// <summary>
        /// Fields are pre-filled from the item; nothing is written back until OK. On OK every value
        /// is parsed before any item property is assigned, so one bad field leaves the whole item
        /// unchanged.
        /// </summary>
        private void SubtitleItemDialog(int position)
        {
            var subtitleItem = SubtitleData.Items[position];

            var builder = new AlertDialog.Builder(this);
            var view = LayoutInflater.Inflate(Resource.Layout.subtitle_line_layout, null);

            var styleSpinner = view.FindViewById<Spinner>(Resource.Id.styleSpinner);
            var nameText = view.FindViewById<EditText>(Resource.Id.nameText);
            var effectText = view.FindViewById<EditText>(Resource.Id.effectText);
            var mainText = view.FindViewById<EditText>(Resource.Id.mainText);

            var currentTimeButton = view.FindViewById<Button>(Resource.Id.currentTimeButton);
            var currentTimeButton1 = view.FindViewById<Button>(Resource.Id.currentTimeButton1);

            var layerText = view.FindViewById<EditText>(Resource.Id.layerIndexText);

            var marginXText = view.FindViewById<EditText>(Resource.Id.marginXText);
            var marginYText = view.FindViewById<EditText>(Resource.Id.marginYText);
            var marginVText = view.FindViewById<EditText>(Resource.Id.marginVText);

            var startTimeHr = view.FindViewById<EditText>(Resource.Id.startTimeHr);
            var startTimeMin = view.FindViewById<EditText>(Resource.Id.startTimeMin);
            var startTimeSec = view.FindViewById<EditText>(Resource.Id.startTimeSec);
            var startTimeMsec = view.FindViewById<EditText>(Resource.Id.startTimeMsec);

            var endTimeHr = view.FindViewById<EditText>(Resource.Id.endTimeHr);
            var endTimeMin = view.FindViewById<EditText>(Resource.Id.endTimeMin);
            var endTimeSec = view.FindViewById<EditText>(Resource.Id.endTimeSec);
            var endTimeMsec = view.FindViewById<EditText>(Resource.Id.endTimeMsec);

            var isComment = view.FindViewById<CheckBox>(Resource.Id.isComment);

            // Times are shown as hours, minutes, seconds and centiseconds, e.g. 3723456 ms shows
            // 01, 02, 03 and 45, because 456 ms / 10 is truncated to 45.
            var startSpan = new TimeSpan(0, 0, 0, 0, subtitleItem.StartTime);
            startTimeHr.Text = startSpan.Hours.ToString("00");
            startTimeMin.Text = startSpan.Minutes.ToString("00");
            startTimeSec.Text = startSpan.Seconds.ToString("00");
            startTimeMsec.Text = Math.Truncate(startSpan.Milliseconds / 10d).ToString("00");

            var endSpan = new TimeSpan(0, 0, 0, 0, subtitleItem.EndTime);
            endTimeHr.Text = endSpan.Hours.ToString("00");
            endTimeMin.Text = endSpan.Minutes.ToString("00");
            endTimeSec.Text = endSpan.Seconds.ToString("00");
            endTimeMsec.Text = Math.Truncate(endSpan.Milliseconds / 10d).ToString("00");

            nameText.Text = subtitleItem.Name;
            effectText.Text = subtitleItem.Effect;
            mainText.Text = subtitleItem.Text;

            // Invariant culture keeps '.' as the decimal mark, matching the invariant parse on OK.
            layerText.Text = subtitleItem.Layer.ToString(System.Globalization.CultureInfo.InvariantCulture);

            // marginXText carries MarginL and marginYText carries MarginR; the OK handler reads
            // them back in the same pairing.
            marginXText.Text = subtitleItem.MarginL.ToString(System.Globalization.CultureInfo.InvariantCulture);
            marginYText.Text = subtitleItem.MarginR.ToString(System.Globalization.CultureInfo.InvariantCulture);
            marginVText.Text = subtitleItem.MarginV.ToString(System.Globalization.CultureInfo.InvariantCulture);

            isComment.Checked = subtitleItem.EventType == EventType.Comment;

            //Declare spinner items
            var currentStyleNames = SubtitleData.Styles.Select(style => style.Name).ToList();

            //Incorporate "[No Style]" into style names list
            var styleNames = new[] {"[No Style]"}.Union(currentStyleNames).ToArray();

            //Declare spinner adapter
            var styleAdapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleSpinnerDropDownItem, styleNames);

            //Declare drop down view resources
            styleAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);

            //Apply adapter to style spinner
            styleSpinner.Adapter = styleAdapter;

            // The spinner position is the style's index plus one because "[No Style]" sits at
            // position 0; e.g. styles Default and Sign with StyleName "Sign" select position 2,
            // and an unknown name selects 0.
            var index = currentStyleNames.IndexOf(subtitleItem.StyleName);

            styleSpinner.SetSelection(index != -1 ? index + 1 : 0);

            // Copies the player position into the start fields, or 0 without a player; e.g. 65432
            // ms becomes 00, 01, 05 and 43.
            currentTimeButton.Click += delegate
            {
                var timeSpan = new TimeSpan(0, 0, 0, 0, (int) (exoPlayer?.CurrentPosition ?? 0));

                startTimeHr.Text = timeSpan.Hours.ToString("00");
                startTimeMin.Text = timeSpan.Minutes.ToString("00");
                startTimeSec.Text = timeSpan.Seconds.ToString("00");
                startTimeMsec.Text = Math.Truncate(timeSpan.Milliseconds / 10d).ToString("00");
            };

            // Same as the start button, but fills the end fields.
            currentTimeButton1.Click += delegate
            {
                var timeSpan = new TimeSpan(0, 0, 0, 0, (int) (exoPlayer?.CurrentPosition ?? 0));

                endTimeHr.Text = timeSpan.Hours.ToString("00");
                endTimeMin.Text = timeSpan.Minutes.ToString("00");
                endTimeSec.Text = timeSpan.Seconds.ToString("00");
                endTimeMsec.Text = Math.Truncate(timeSpan.Milliseconds / 10d).ToString("00");
            };

            builder.SetView(view);
            builder.SetTitle("Edit Line");
            builder.SetPositiveButton(GetString(Resource.String.dialogOk), delegate
            {
                try
                {
                    // Centiseconds are multiplied back by 10, so "45" gives 450 ms and edits have
                    // 10 ms precision. The TimeSpan constructor carries overflowing parts, so 90
                    // seconds becomes 1 minute 30.
                    var start = new TimeSpan(0, int.Parse(startTimeHr.Text), int.Parse(startTimeMin.Text), int.Parse(startTimeSec.Text), int.Parse(startTimeMsec.Text) * 10);
                    var end = new TimeSpan(0, int.Parse(endTimeHr.Text), int.Parse(endTimeMin.Text), int.Parse(endTimeSec.Text), int.Parse(endTimeMsec.Text) * 10);
                    var layer = int.Parse(layerText.Text, System.Globalization.CultureInfo.InvariantCulture);
                    var marginL = float.Parse(marginXText.Text, System.Globalization.CultureInfo.InvariantCulture);
                    var marginR = float.Parse(marginYText.Text, System.Globalization.CultureInfo.InvariantCulture);
                    var marginV = float.Parse(marginVText.Text, System.Globalization.CultureInfo.InvariantCulture);

                    // Stored as whole milliseconds, matching how the dialog read them.
                    subtitleItem.StartTime = (int) start.TotalMilliseconds;
                    subtitleItem.EndTime = (int) end.TotalMilliseconds;
                    // Position 0 ("[No Style]") is stored as an empty style name.
                    subtitleItem.StyleName = styleSpinner.SelectedItemPosition > 0 ? styleNames[styleSpinner.SelectedItemPosition] : string.Empty;
                    subtitleItem.Name = nameText.Text;
                    subtitleItem.Effect = effectText.Text;
                    subtitleItem.Text = mainText.Text;
                    subtitleItem.Layer = layer;
                    subtitleItem.MarginL = marginL;
                    subtitleItem.MarginR = marginR;
                    subtitleItem.MarginV = marginV;
                    subtitleItem.EventType = isComment.Checked ? EventType.Comment : EventType.Dialogue;

                    // Only the list redraws here; the video overlay changes on the next
                    // UpdateSubtitleLine call.
                    Adapter.NotifyDataSetChanged();
                }
                catch (Exception ex) when (ex is FormatException || ex is OverflowException || ex is ArgumentOutOfRangeException)
                {
                    // Reached only from the parse phase, before any assignment, so the item keeps
                    // its old values.
                    AndroidHelper.MessageBox(this, "Error", "A value is not a valid number. The line was not changed.");
                }
            });

            builder.SetNegativeButton(GetString(Resource.String.dialogCancel),
                (s, e) => { ((AlertDialog) s).Dismiss(); });

            builder.Create().Show();
        }

        /// <summary>
        /// Edits the script header. It uses the same parse-first pattern as the line dialog, so
        /// invalid resolution text leaves every property unchanged.
        /// </summary>
        private void SubtitlePropertiesDialog()
        {
            var builder = new AlertDialog.Builder(this);
            var view = LayoutInflater.Inflate(Resource.Layout.subtitle_properties_layout, null);

            var titleText = view.FindViewById<EditText>(Resource.Id.titleText);
            var originalScriptText = view.FindViewById<EditText>(Resource.Id.originalScriptText);
            var translationText = view.FindViewById<EditText>(Resource.Id.translationText);
            var editingText = view.FindViewById<EditText>(Resource.Id.editingText);
            var timingText = view.FindViewById<EditText>(Resource.Id.timingText);
            var synchPointText = view.FindViewById<EditText>(Resource.Id.synchPointText);
            var updatedByText = view.FindViewById<EditText>(Resource.Id.updatedByText);
            var updateDetailsText = view.FindViewById<EditText>(Resource.Id.updateDetailsText);

            titleText.Text = SubtitleData.Properties.Title;
            originalScriptText.Text = SubtitleData.Properties.Script;
            translationText.Text = SubtitleData.Properties.Translation;
            editingText.Text = SubtitleData.Properties.Editing;
            timingText.Text = SubtitleData.Properties.Timing;
            synchPointText.Text = SubtitleData.Properties.SynchPoint;
            updatedByText.Text = SubtitleData.Properties.UpdatedBy;
            updateDetailsText.Text = SubtitleData.Properties.UpdateDetails;

            var playResX = view.FindViewById<EditText>(Resource.Id.playResX);
            var playResY = view.FindViewById<EditText>(Resource.Id.playResY);
            var yCbCrMatrix = view.FindViewById<Spinner>(Resource.Id.yCbCrMatrix);
            var wrapStyle = view.FindViewById<Spinner>(Resource.Id.wrapStyle);
            var scaleBorderAndShadow = view.FindViewById<CheckBox>(Resource.Id.scaleBorderAndShadow);

            // -1 marks an unset resolution and is shown as empty text; empty text maps back to -1
            // on OK.
            playResX.Text = SubtitleData.Properties.PlayResX != -1 ? SubtitleData.Properties.PlayResX.ToString(System.Globalization.CultureInfo.InvariantCulture) : string.Empty;
            playResY.Text = SubtitleData.Properties.PlayResY != -1 ? SubtitleData.Properties.PlayResY.ToString(System.Globalization.CultureInfo.InvariantCulture) : string.Empty;

            // Spinner positions follow this array, and the chosen name is written back as text.
            string[] matrix = {"None", "TV.601", "PC.601", "TV.709", "PC.709", "TV.FCC", "PC.FCC", "TV.240M", "PC.240M"};
            yCbCrMatrix.Adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleSpinnerDropDownItem, matrix);
            yCbCrMatrix.SetSelection(Array.IndexOf(matrix, SubtitleData.Properties.YCbCrMatrix));

            // Each entry's position equals its numeric wrap style 0 to 3, so the stored number
            // selects the entry directly and the position is saved back as the number.
            string[] wrapStyles = { "0: Smart wrapping, top line is wider", "1: End-of-line word wrapping, only \\N breaks", "2: No word wrapping, both \\n and \\N break", "3: Smart wrapping, bottom line is wider"};
            wrapStyle.Adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleSpinnerDropDownItem, wrapStyles);
            wrapStyle.SetSelection(SubtitleData.Properties.WrapStyle);

            scaleBorderAndShadow.Checked = SubtitleData.Properties.ScaledBorderAndShadow;

            builder.SetView(view);
            builder.SetTitle("Edit Properties");

            builder.SetPositiveButton(GetString(Resource.String.dialogOk), delegate
            {
                try
                {
                    // Both numbers are parsed before any property is assigned; blank or whitespace
                    // text becomes -1.
                    var resX = string.IsNullOrWhiteSpace(playResX.Text) ? -1 : int.Parse(playResX.Text, System.Globalization.CultureInfo.InvariantCulture);
                    var resY = string.IsNullOrWhiteSpace(playResY.Text) ? -1 : int.Parse(playResY.Text, System.Globalization.CultureInfo.InvariantCulture);

                    SubtitleData.Properties.Title = titleText.Text;
                    SubtitleData.Properties.Script = originalScriptText.Text;
                    SubtitleData.Properties.Translation = translationText.Text;
                    SubtitleData.Properties.Editing = editingText.Text;
                    SubtitleData.Properties.Timing = timingText.Text;
                    SubtitleData.Properties.SynchPoint = synchPointText.Text;
                    SubtitleData.Properties.UpdatedBy = updatedByText.Text;
                    SubtitleData.Properties.UpdateDetails = updateDetailsText.Text;
                    SubtitleData.Properties.PlayResX = resX;
                    SubtitleData.Properties.PlayResY = resY;
                    // The matrix is written only when the spinner has a selection; otherwise the
                    // stored name stays.
                    if (yCbCrMatrix.SelectedItemPosition >= 0)
                    {
                        SubtitleData.Properties.YCbCrMatrix = matrix[yCbCrMatrix.SelectedItemPosition];
                    }
                    SubtitleData.Properties.WrapStyle = wrapStyle.SelectedItemPosition;
                    SubtitleData.Properties.ScaledBorderAndShadow = scaleBorderAndShadow.Checked;
                }
                catch (Exception ex) when (ex is FormatException || ex is OverflowException)
                {
                    AndroidHelper.MessageBox(this, "Error", "PlayResX and PlayResY must be whole numbers. The properties were not changed.");
                }
            });

            builder.SetNegativeButton(GetString(Resource.String.dialogCancel),
                (s, e) => { ((AlertDialog) s).Dismiss(); });

            builder.Create().Show();
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            var inflater = new MenuInflater(this);
            inflater.Inflate(Resource.Menu.subtitle_editor_menu, menu);
            return base.OnCreateOptionsMenu(menu);
        }

        /// <summary>
        /// Request codes sent from here must match OnActivityResult: 1 is save-as, 2 is video,
        /// 53072 is styles, 55056 is attachments and 1000 is import.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.menuSave:
                    // The call without arguments binds to SaveFile(bool, bool) with both defaults,
                    // so it writes to _path behind a progress dialog and keeps the editor open.
                    RunOnUiThread(async () => { await SaveFile(); });
                    break;
                case Resource.Id.menuSaveAs:
                    CallSaveFileAs();
                    break;
                case Resource.Id.menuOpenVideo:
                    // The returned extension is checked again when the result comes back.
                    CallFilePicker(new[] {".mp4", ".mkv", ".avi"}, 2);
                    break;
                case Resource.Id.menuStyles:
                {
                    var intent = new Intent(this, typeof(StylesEditor));
                    // The full style list goes out as serialized bytes, and the returned list
                    // replaces it as a whole.
                    intent.PutExtra("styles", BinarySerializer.SerializeAsBytes(SubtitleData.Styles));
                    intent.PutExtra("isLicensed", IsLicensed);
                    StartActivityForResult(intent, 53072);
                    break;
                }
                case Resource.Id.menuAttachments:
                {
                    var intent = new Intent(this, typeof(AttachmentsEditor));
                    // Attachments go out as bytes in the extra but come back as a file path that
                    // is read from disk.
                    intent.PutExtra("attachments", BinarySerializer.SerializeAsBytes(SubtitleData.Attachments));
                    StartActivityForResult(intent, 55056);
                    break;
                }
                case Resource.Id.menuImport:
                    CallFilePicker(new[] {".ass", ".srt", ".vtt"}, 1000);
                    break;
                case Resource.Id.menuProperties:
                    SubtitlePropertiesDialog();
                    break;
                case Resource.Id.enabledRendering:
                    // The menu shows this item as checked when rendering is enabled, which is the
                    // inverse of this flag.
                    forceNotRenderSubtitle = !forceNotRenderSubtitle;
                    break;
                case Resource.Id.scrollThroughList:
                    scrollThroughList = !scrollThroughList;
                    break;
                case Resource.Id.elementsLimit:
                    NumberDialog("Events drawn per frame (0 is no limit)", elementsLimit, value => elementsLimit = value);
                    break;
                case Resource.Id.videoBoundsToggle:
                    // Hiding the container also makes UpdateSubtitleLine skip rendering.
                    videoContainer.Visibility = videoContainer.Visibility == ViewStates.Gone ? ViewStates.Visible : ViewStates.Gone;
                    break;
                case Resource.Id.autosaveInterval:
                    // The timer is stopped and, for a non-zero value, restarted so the new
                    // interval applies at once; e.g. 10 gives 600000 ms, while 0 leaves it
                    // stopped.
                    NumberDialog("Autosave interval in minutes (0 is off)", Settings.AutosaveInterval, value =>
                    {
                        Settings.AutosaveInterval = value;
                        autosaveTimer.Stop();
                        if (value != 0)
                        {
                            autosaveTimer.Interval = value * 60 * 1000;
                            autosaveTimer.Start();
                        }
                    });
                    break;
            }

            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Starts the file picker with the given extension filter serialized to a string; mode is
        /// passed as the literal 1 here, while CallSaveFileAs passes FilePickerMode.Save.
        /// </summary>
        private void CallFilePicker(string[] filter, int requestCode)
        {
            var intent = new Intent(this, typeof(FilePickerActivity));

            intent.PutExtra("directory_name", "");
            intent.PutExtra("initial_directory", Settings.FilePickerLocation);
            intent.PutExtra("mode", 1);
            intent.PutExtra("filter", filter.SerializeAsString());

            StartActivityForResult(intent, requestCode);
        }

        /// <summary>
        /// Accepts only non-negative integers; text that fails TryParse or is negative shows an
        /// error and onOk is not called.
        /// </summary>
        private void NumberDialog(string message, int value, Action<int> onOk)
        {
            var builder = new AlertDialog.Builder(this);
            var view = LayoutInflater.Inflate(Resource.Layout.promptText, null);
            var editText = view.FindViewById<EditText>(Resource.Id.textPromptInput);
            editText.Text = value.ToString(System.Globalization.CultureInfo.InvariantCulture);

            builder.SetView(view);
            builder.SetMessage(message);
            builder.SetPositiveButton(GetString(Resource.String.dialogOk), delegate
            {
                if (int.TryParse(editText.Text, out var number) && number >= 0)
                {
                    onOk(number);
                }
                else
                {
                    AndroidHelper.MessageBox(this, "Error", "Value is not a valid number");
                }
            });
            builder.SetNegativeButton(GetString(Resource.String.dialogCancel), (s, e) => { ((AlertDialog) s).Dismiss(); });

            builder.Create().Show();
        }

        /// <summary>
        /// Picker in save mode limited to the three writable extensions; the result comes back
        /// under request code 1.
        /// </summary>
        private void CallSaveFileAs()
        {
            var intent = new Intent(this, typeof(FilePickerActivity));

            intent.PutExtra("directory_name", "");
            intent.PutExtra("initial_directory", Settings.FilePickerLocation);
            intent.PutExtra("mode", (int) FilePickerMode.Save);
            intent.PutExtra("filter", new[] {".ass", ".srt", ".vtt"}.SerializeAsString());

            StartActivityForResult(intent, 1);
        }

        /// <summary>
        /// Exports to the chosen path without changing _path, so later plain saves still target the
        /// opened file, and the last-saved label is not updated.
        /// </summary>
        private async Task SaveFile(string selected)
        {
            var progress = new ProgressDialog(this)
            {
                Indeterminate = true
            };

            progress.SetProgressStyle(ProgressDialogStyle.Spinner);
            progress.SetMessage("Exporting file...");
            progress.SetCancelable(false);
            progress.Show();

            try
            {
                await SubtitleHelper.WriteSubtitle(SubtitleData, selected);

                progress.Dismiss();

                Toast.MakeText(this, "Exported as " + selected, ToastLength.Short).Show();
            }
            catch (Exception ex)
            {
                progress.Dismiss();

                AndroidHelper.ErrorBox(this, ex);
            }
        }

        /// <summary>
        /// Called from the autosave timer's thread-pool thread, so the save is posted to the UI
        /// thread, where toasts can be shown.
        /// </summary>
        private void Autosave()
        {
            RunOnUiThread(async () => { await SaveFile(false, true); });
        }

        /// <summary>
        /// In automated mode it shows whole minutes since the last manual save, e.g. 150 s ago
        /// shows 2, and shows nothing new before the first manual save. In manual mode it shows 0
        /// and stamps the current time.
        /// </summary>
        private void UpdateLastSavedText(bool isAutomated = true)
        {
            if (SupportActionBar != null)
            {
                if (isAutomated)
                {
                    if (lastSavedTime != DateTime.MinValue)
                    {
                        SupportActionBar.Subtitle = "Last saved " + Math.Floor((DateTime.Now - lastSavedTime).TotalMinutes) + " minutes ago";
                    }
                }
                else
                {
                    SupportActionBar.Subtitle = "Last saved 0 minutes ago";
                    lastSavedTime = DateTime.Now;
                }
            }
        }

        /// <summary>
        /// The non-silent path writes to _path, then either finishes the activity, as Save and Exit
        /// needs, or updates the label and may show an interstitial. The silent path writes to a
        /// fixed autosave file, leaves lastSavedTime alone and reports failure only by toast.
        /// </summary>
        private async Task SaveFile(bool finishActivityAfterSuccess = false, bool silent = false)
        {
            if (!silent)
            {
                var progress = new ProgressDialog(this)
                {
                    Indeterminate = true
                };

                progress.SetProgressStyle(ProgressDialogStyle.Spinner);
                progress.SetMessage("Saving file...");
                progress.SetCancelable(false);
                progress.Show();

                try
                {
                    await SubtitleHelper.WriteSubtitle(SubtitleData, _path);
                    // The copy overwrites, so the backup always holds the most recent successful
                    // manual save.
                    File.Copy(_path, System.IO.Path.Combine(AndroidHelper.ExtDataDir, "backup.ass"), true);

                    progress.Dismiss();

                    Toast.MakeText(this, "Saved!", ToastLength.Short).Show();

                    if (finishActivityAfterSuccess)
                    {
                        Finish();
                    }
                    else
                    {
                        UpdateLastSavedText(false);
                        // The interstitial is shown only after a save that keeps the editor open,
                        // and only for unlicensed sessions.
                        if (!IsLicensed)
                        {
                            ((Helpers.AdListener) InterstitialAd.AdListener).Show();
                        }
                    }
                }
                catch (Exception ex)
                {
                    progress.Dismiss();
                    AndroidHelper.ErrorBox(this, ex);
                }
            }
            else
            {
                try
                {
                    // Autosaves go to a fixed file in the external data directory, so each one
                    // replaces the previous one.
                    string path = System.IO.Path.Combine(AndroidHelper.ExtDataDir, "autosave.ass");

                    await SubtitleHelper.WriteSubtitle(SubtitleData, path);

                    Toast.MakeText(this, "Autosaved to " + path, ToastLength.Long).Show();
                }
                catch
                {
                    Toast.MakeText(this, "Autosave failed!", ToastLength.Short).Show();
                }
            }
        }

        /// <summary>
        /// The list is cloned and edited, then assigned back to Settings as a whole. An existing
        /// path is moved rather than duplicated; a new path is inserted at index 0, e.g. [a, b]
        /// with c opened becomes [c, a, b].
        /// </summary>
        private void UpdateFileHistory()
        {
            var history = Settings.FileHistoryList.Clone().ToList();

            if (history.Contains(_path))
            {
                int index = history.IndexOf(_path);

                history.MoveItemAtIndexToFront(index);
            }
            else
            {
                history.Insert(0, _path);
            }

            Settings.FileHistoryList = history;
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            // For every request code, Canceled and FirstUser do nothing, Ok handles the result,
            // and any other result code throws.
            switch (requestCode)
            {
                case 1:
                {
                    switch (resultCode)
                    {
                        case Result.Canceled:
                            break;
                        case Result.FirstUser:
                            break;
                        case Result.Ok:
                        {
                            // The picker returns the chosen path under the "selected_dir" key.
                            var selected = data.GetStringExtra("selected_dir");
                            var selectedExtension = System.IO.Path.GetExtension(selected);

                            try
                            {
                                // The format comes from the chosen extension; the export itself is
                                // handed to CheckSaveCompatibilities as a callback that saves on
                                // the UI thread.
                                SubtitleHelper.CheckSaveCompatibilities(this, SubtitleData, SubtitleHelper.GetFormat(selectedExtension), delegate { RunOnUiThread(async () => { await SaveFile(selected); }); });
                            }
                            catch (Exception ex)
                            {
                                AndroidHelper.ErrorBox(this, ex);
                            }

                            break;
                        }
                        default:
                            throw new ArgumentOutOfRangeException(nameof(resultCode), resultCode, null);
                    }

                    break;
                }
                case 2:
                {
                    switch (resultCode)
                    {
                        case Result.Canceled:
                            break;
                        case Result.FirstUser:
                            break;
                        case Result.Ok:
                        {
                            var selected = data.GetStringExtra("selected_dir");
                            // Lower-casing lets ".MP4" pass the same check as ".mp4".
                            var selectedExtension = System.IO.Path.GetExtension(selected).ToLower();
                            
                            if (selectedExtension != ".mp4" && selectedExtension != ".mkv" && selectedExtension != ".avi")
                            {
                                AndroidHelper.MessageBox(this, "Error", "Unsupported video format");

                                return;
                            }

                            // Probed before preparing so the subtitle's PlayResX and PlayResY and
                            // the timer interval match the new video; this overwrites any
                            // resolution set in the properties dialog.
                            GetVideoMetadata(selected);

                            PrepareExoPlayerFromFileUri(Uri.Parse(selected));

                            if (IsLicensed) break;

                            ((Helpers.AdListener) InterstitialAd.AdListener).Show();

                            break;
                        }
                        default:
                            throw new ArgumentOutOfRangeException(nameof(resultCode), resultCode, null);
                    }

                    break;
                }
                case 53072:
                {
                    switch (resultCode)
                    {
                        case Result.Canceled:
                            break;
                        case Result.FirstUser:
                            break;
                        case Result.Ok:
                            // The returned list replaces all styles at once.
                            var newValue = data.GetByteArrayExtra("styles").DeserializeAs<List<SubtitleStyle>>();
                            SubtitleData.Styles = newValue;

                            if (beforePauseUri != null)
                            {
                                // Forced because the indices are unchanged while the styles are
                                // not; dontScroll keeps the list where it is. Without a loaded
                                // video there is nothing to redraw.
                                UpdateSubtitleLine(true, true);
                            }

                            if (IsLicensed) break;

                            ((Helpers.AdListener) InterstitialAd.AdListener).Show();

                            break;
                        default:
                            throw new ArgumentOutOfRangeException(nameof(resultCode), resultCode, null);
                    }

                    break;
                }
                case 55056:
                {
                    switch (resultCode)
                    {
                        case Result.Canceled:
                            break;
                        case Result.FirstUser:
                            break;
                        case Result.Ok:
                            // The extra holds a file path, and the serialized list is read from
                            // that file.
                            var attachmentsText = data.GetStringExtra("attachments");
                            var attachments = File.ReadAllBytes(attachmentsText).DeserializeAs<List<SubtitleAttachment>>();
                            SubtitleData.Attachments = attachments;

                            if (IsLicensed) break;

                            ((Helpers.AdListener) InterstitialAd.AdListener).Show();

                            break;
                        default:
                            throw new ArgumentOutOfRangeException(nameof(resultCode), resultCode, null);
                    }

                    break;
                }
                case 1000:
                {
                    switch (resultCode)
                    {
                        case Result.Canceled:
                            break;
                        case Result.FirstUser:
                            break;
                        case Result.Ok:
                            // Runs as an async lambda on the UI thread so the import spinner can
                            // show while the file is parsed.
                            RunOnUiThread(async () =>
                            {
                                var progress = new ProgressDialog(this)
                                {
                                    Indeterminate = true
                                };

                                progress.SetProgressStyle(ProgressDialogStyle.Spinner);
                                progress.SetMessage("Importing...");
                                progress.SetCancelable(false);
                                progress.Show();

                                SubtitleData subtitleData;

                                try
                                {
                                    var path = data.GetStringExtra("selected_dir");

                                    subtitleData = await SubtitleHelper.ParseSubtitle(path);

                                    progress.Dismiss();
                                }
                                catch (Exception ex)
                                {
                                    progress.Dismiss();
                                    AndroidHelper.ErrorBox(this, ex);
                                    return;
                                }

                                if (subtitleData != null)
                                {
                                    // Captured before AddRange so the list scrolls to the last
                                    // existing row, just above the first imported one; e.g. with
                                    // 10 rows and 5 imported it scrolls to index 9.
                                    int count = SubtitleData.Items.Count;

                                    SubtitleData.Items.AddRange(subtitleData.Items);
                                    Adapter.NotifyDataSetChanged();
                                    // Imported events may now cover the current position;
                                    // dontScroll prevents the list from jumping away from the
                                    // import point.
                                    UpdateSubtitleLine(false, true);
                                    _listView.SmoothScrollToPositionFromTop(count - 1, 0);
                                }
                                else
                                {
                                    AndroidHelper.MessageBox(this, "Error", "Unable to read subtitle file");
                                }

                                if (IsLicensed) return;

                                ((Helpers.AdListener) InterstitialAd.AdListener).Show();
                            });

                            break;
                        default:
                            throw new ArgumentOutOfRangeException(nameof(resultCode), resultCode, null);
                    }

                    break;
                }
            }
        }

        /// <summary>
        /// Without a player no seek happens and UpdateSubtitleLine looks up events at position -1.
        /// </summary>
        private void SeekVideo(int pos)
        {
            if (exoPlayer != null)
            {
                exoPlayer.SeekTo(SubtitleData.Items[pos].StartTime);
            }

            UpdateSubtitleLine();
        }

        /// <summary>
        /// Checked row positions in descending order, e.g. checked rows 2 and 5 give [5, 2];
        /// removing items in this order does not shift positions that are still to be handled.
        /// </summary>
        private int[] ListViewCheckedItemPositions
        {
            get
            {
                SparseBooleanArray sblCheckedItems = _listView.CheckedItemPositions;

                var checkedItemPositions = new List<int>();

                for (int i = SubtitleData.Items.Count - 1; i >= 0; i--)
                {
                    if (sblCheckedItems.Get(i))
                    {
                        checkedItemPositions.Add(i);
                    }
                }

                return checkedItemPositions.ToArray();
            }
        }

        /// <summary>
        /// After a pause with a player, the old player is released and a new one is built with
        /// reloadFile true, which reopens the video and restores position and play state.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();

            if (isToPause)
            {
                ReleasePlayer();
                InitializeExoPlayer(true);
                isToPause = false;
            }
        }

        /// <summary>
        /// Disposing the timers stops further ticks from touching this activity's views after it is
        /// destroyed.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            videoRenderTimer?.Dispose();
            autosaveTimer?.Dispose();
            autosaveLastTimer?.Dispose();
        }

        protected override void OnStop()
        {
            base.OnStop();

            if (exoPlayer != null)
            {
                exoPlayer.Stop();
            }
        }

        /// <summary>
        /// Records the play flag, position and window before Stop, so InitializeExoPlayer(true) can
        /// restore them on resume.
        /// </summary>
        protected override void OnPause()
        {
            base.OnPause();

            if (exoPlayer != null)
            {
                isToPause = true;

                prevPlayWhenReady = exoPlayer.PlayWhenReady;
                prevCurrentPosition = exoPlayer.CurrentPosition;
                prevCurrentWindowIndex = exoPlayer.CurrentWindowIndex;

                exoPlayer.Stop();
            }
        }

        /// <summary>
        /// Save and Exit checks format compatibility, then saves with finishActivityAfterSuccess
        /// true, so the editor closes only after a successful write. Cancel only closes the dialog.
        /// </summary>
        public override void OnBackPressed()
        {
            new AlertDialog.Builder(this)
                .SetMessage("Are you sure you want to exit the Editor?")
                .SetPositiveButton("Save and Exit", (sender, e) =>
                {
                    SubtitleHelper.CheckSaveCompatibilities(this, SubtitleData, SubtitleData.Format, delegate
                    {
                        RunOnUiThread(async () =>
                        {
                            await SaveFile(true);
                        });
                    });
                })
                .SetNegativeButton("Exit without Saving", (sender, e) => { Finish(); })
                .SetNeutralButton("Cancel", (sender, e) => { })
                .SetCancelable(true)
                .Show();
        }

        /// <summary>
        /// Rebuilt each time the menu opens, so check marks and titles reflect the current fields;
        /// e.g. elementsLimit 5 shows "Events per Frame: 5" and autosave 10 shows "Autosave: Every
        /// 10 Minutes".
        /// </summary>
        public override bool OnPrepareOptionsMenu(IMenu menu)
        {
            base.OnPrepareOptionsMenu(menu);

            var renderingSubMenu = menu.FindItem(Resource.Id.performanceSubMenu).SubMenu;
            renderingSubMenu.FindItem(Resource.Id.enabledRendering).SetChecked(!forceNotRenderSubtitle);
            renderingSubMenu.FindItem(Resource.Id.scrollThroughList).SetChecked(scrollThroughList);
            renderingSubMenu.FindItem(Resource.Id.elementsLimit).SetTitle("Events per Frame: " + (elementsLimit == 0 ? "No Limit" : elementsLimit.ToString()));
            menu.FindItem(Resource.Id.autosaveInterval).SetTitle("Autosave: " + (Settings.AutosaveInterval == 0 ? "Off" : "Every " + Settings.AutosaveInterval + " Minutes"));

            var optionsSubMenu = menu.FindItem(Resource.Id.displaySubMenu).SubMenu;
            var videoContainerToggleButton = optionsSubMenu.FindItem(Resource.Id.videoBoundsToggle);
            // A container that does not exist yet counts as Gone, so the item reads "Show Video
            // Area".
            videoContainerToggleButton.SetTitle(((videoContainer?.Visibility ?? ViewStates.Gone) == ViewStates.Gone ? "Show" : "Hide") + " Video Area");

            return true;
        }

        /// <summary>
        /// The position is read on the calling thread; the index lookup, change check and bitmap
        /// render run in Task.Run, while list and image changes are posted to the UI thread.
        /// forceUpdate skips the unchanged-indices shortcut; dontScroll keeps the list in place.
        /// </summary>
        private void UpdateSubtitleLine(bool forceUpdate = false, bool dontScroll = false)
        {
            // -1 stands for no player; the value is captured here so the worker task does not read
            // the player.
            var currentPosition = (int)(exoPlayer?.CurrentPosition ?? -1);
            // ReSharper disable once AssignNullToNotNullAttribute
            Task.Run(() =>
            {
                // The first element is the primary active event, and -1 there means nothing is
                // active at this position.
                var indices = Adapter.CurrentLineIndices(currentPosition);
                var index = indices[0];

                var subtitleItem = index != -1 ? SubtitleData.Items[index] : null;

                if (subtitleItem == null)
                {
                    RunOnUiThread(() =>
                    {
                        if (_subtitleRenderer != null)
                        {
                            _subtitleRenderer.SetImageResource(global::Android.Resource.Color.Transparent);
                        }
                    });

                    return;
                }

                // The shortcut applies only when no active event has animation tags, the update is
                // not forced and the indices match the last ones; animated events change over time
                // and are always redrawn.
                if (!Array.Exists(indices, i => SubtitleData.Items[i].HasAnimationTags) && !forceUpdate && oldIndices.SequenceEqual(indices))
                {
                    var drawable = _subtitleRenderer?.Drawable;
                    var hasSubtitle = drawable != null;

                    // A ColorDrawable is the transparent clear state, and a BitmapDrawable without
                    // a bitmap also counts as empty, so either case falls through and renders
                    // again.
                    if (hasSubtitle)
                    {
                        if (drawable is BitmapDrawable bmpDrawable)
                        {
                            hasSubtitle = bmpDrawable.Bitmap != null;
                        }
                        else if (drawable is ColorDrawable)
                        {
                            hasSubtitle = false;
                        }
                    }

                    if (hasSubtitle || index == -1 || oldIndices[0] == -1)
                        return;
                }

                // Recorded before rendering so the next tick can compare against this set.
                oldIndices = indices;

                RunOnUiThread(() =>
                {
                    if (scrollThroughList && !dontScroll)
                    {
                        _listView.SmoothScrollToPositionFromTop(index, 0);
                    }

                    // Highlight color with RGB 68, 138, 255 for the active row's timecodes.
                    var highlightColor = new Color(68, 138, 255);

                    var defaultTimecodeColor = Settings.DefaultTimecodeColor;

                    // The previously highlighted row goes back to the user's default timecode
                    // color before the new one is marked.
                    if (_lastItem != null)
                    {
                        _lastItem.FindViewById<TextView>(Resource.Id.label_start).SetTextColor(defaultTimecodeColor);
                        _lastItem.FindViewById<TextView>(Resource.Id.label_end).SetTextColor(defaultTimecodeColor);
                    }

                    // GetChildAt takes a position relative to the first visible row, e.g. active
                    // 40 with first visible 35 gives child 5; an off-screen row returns null, so
                    // it gets no highlight and _lastItem is kept.
                    var item = _listView.GetChildAt(index - _listView.FirstVisiblePosition);

                    if (item == null)
                    {
                        return;
                    }

                    item.FindViewById<TextView>(Resource.Id.label_start).SetTextColor(highlightColor);
                    item.FindViewById<TextView>(Resource.Id.label_end).SetTextColor(highlightColor);

                    _lastItem = item;
                });

                // Highlighting has already been posted; only the bitmap render is skipped.
                if (forceNotRenderSubtitle || (videoContainer?.Visibility == ViewStates.Gone) || _subtitleRenderer == null)
                {
                    //Do not process further if rendering is disabled or the video area is not visible
                    return;
                }

                try
                {
                    // The renderer draws whatever Indices holds, so this assignment must come
                    // before Render.
                    assRenderer.Indices = indices;
                    var bitmap = assRenderer.Render(elementsLimit, currentPosition);

                    RunOnUiThread(() =>
                    {
                        _subtitleRenderer.SetImageBitmap(bitmap);
                    });
                }
                catch (Java.Lang.OutOfMemoryError)
                {
                    // Rendering stays disabled until the user turns it back on in the menu; the
                    // overlay is cleared, the renderer recycled and a collection requested to free
                    // memory.
                    forceNotRenderSubtitle = true;
                    RunOnUiThread(() => Toast.MakeText(this, "Subtitle rendering has been disabled as the system is running out of memory", ToastLength.Long).Show());

                    RunOnUiThread(() =>
                    {
                        _subtitleRenderer.SetImageResource(global::Android.Resource.Color.Transparent);
                    });

                    assRenderer.Recycle();
                    GC.Collect();
                }
            });
        }

        /// <summary>
        /// Any key that is missing, or an extractor failure, leaves the defaults of 1280x720 at 30
        /// fps; if several video tracks exist, the last one read wins. The result also overwrites
        /// the subtitle's play resolution and retunes the render timer.
        /// </summary>
        private void GetVideoMetadata(string path)
        {
            (int Width, int Height, double FrameRate) metadata = (1280, 720, 30d);

            var extractor = new MediaExtractor();

            try
            {
                extractor.SetDataSource(path);

                var count = extractor.TrackCount;

                for (var i = 0; i < count; i++)
                {
                    var format = extractor.GetTrackFormat(i);

                    var mime = format.GetString(MediaFormat.KeyMime);

                    // Only video tracks are read; audio and other tracks are skipped.
                    if (mime.StartsWith("video/"))
                    {
                        if (format.ContainsKey(MediaFormat.KeyWidth))
                        {
                            metadata.Width = format.GetInteger(MediaFormat.KeyWidth);
                        }

                        if (format.ContainsKey(MediaFormat.KeyHeight))
                        {
                            metadata.Height = format.GetInteger(MediaFormat.KeyHeight);
                        }

                        if (format.ContainsKey(MediaFormat.KeyFrameRate))
                        {
                            try
                            {
                                metadata.FrameRate = format.GetFloat(MediaFormat.KeyFrameRate);
                            }
                            catch
                            {
                                // When the frame-rate key holds an integer instead of a float,
                                // GetFloat throws and the integer value is used.
                                metadata.FrameRate = format.GetInteger(MediaFormat.KeyFrameRate);
                            }
                        }
                    }
                }
            }
            catch
            {
                // ignored
            }

            // Reached whether or not probing failed, because the catch swallows the error, so the
            // extractor is always released.
            extractor.Release();

            videoMetadata = metadata;

            SubtitleData.Properties.PlayResX = videoMetadata.Width;
            SubtitleData.Properties.PlayResY = videoMetadata.Height;

            // E.g. 24 fps gives about 41.67 ms per tick and 60 fps gives about 16.67 ms.
            videoRenderTimer.Interval = 1000d / videoMetadata.FrameRate;
        }

        /// <summary>
        /// Builds a new player and binds it to the view, the time bar listener, the buffering
        /// overlay and the frame-step buttons, which stay disabled until a video is prepared. Click
        /// handlers are attached only when reloadFile is false so a rebuild does not stack
        /// duplicates; they read the exoPlayer field and so act on the current player.
        /// </summary>
        private void InitializeExoPlayer(bool reloadFile = false)
        {
            // Buffer durations in ExoPlayer's order: 15000 ms minimum, 50000 ms maximum, 2500 ms
            // before playback starts and 5000 ms after a rebuffer; time thresholds take priority
            // over the byte target.
            var loadControl = new DefaultLoadControl.Builder().SetAllocator(new DefaultAllocator(true, 16)).SetBufferDurationsMs(15000, 50000, 2500, 5000).SetTargetBufferBytes(-1).SetPrioritizeTimeOverSizeThresholds(true).CreateDefaultLoadControl();
            var selector = new DefaultTrackSelector();

            selector.SetRendererDisabled(3, true);
            selector.ClearSelectionOverrides();

            _videoView = FindViewById<Com.Google.Android.Exoplayer2.UI.PlayerView>(Resource.Id.exoPlayerViewStream);
            exoPlayer = ExoPlayerFactory.NewSimpleInstance(this, selector, loadControl);
            // Clearing Player first detaches the view from any earlier instance before the new one
            // is bound.
            _videoView.Player = null;
            _videoView.Player = exoPlayer;
            // Exact seeking lands frame steps and row seeks on the requested millisecond instead
            // of a nearby keyframe.
            exoPlayer.SeekParameters = SeekParameters.Exact;

            _subtitleRenderer = FindViewById<ImageView>(Resource.Id.exoSubtitleRenderer);

            var exoPlayerTimeBar = FindViewById<Com.Google.Android.Exoplayer2.UI.DefaultTimeBar>(Resource.Id.exo_progress);

            // Removes the old listener so rebuilt players do not leave stale listeners on the time
            // bar.
            if (scrubListener != null)
            {
                exoPlayerTimeBar.RemoveListener(scrubListener);
            }

            // The scrubbed position is ignored, because UpdateSubtitleLine reads the player's
            // position itself.
            scrubListener = new ScrubListener(exoPlayer, (position) => { UpdateSubtitleLine(); });
            exoPlayerTimeBar.AddListener(scrubListener);

            //Initialize buffering screen
            var buffering = FindViewById(Resource.Id.bufferingLayout);

            // Only the buffering and ready states change the overlay; other states leave its
            // visibility as it is.
            exoPlayer.AddListener(new ExoPlayerEventListener((playWhenReady, playbackState) =>
            {
                switch (playbackState)
                {
                    case Player.StateBuffering:
                        buffering.Visibility = ViewStates.Visible;
                        break;
                    case Player.StateReady:
                        buffering.Visibility = ViewStates.Gone;
                        break;
                }
            }));

            var backOneFrameButton = FindViewById<ImageButton>(Resource.Id.backOneFrame);
            backOneFrameButton.Enabled = false;
            // The opacity resource is a percentage, e.g. 50 becomes an alpha of 0.5.
            backOneFrameButton.Alpha = Resources.GetInteger(Resource.Integer.exo_media_button_opacity_percentage_disabled) / 100f;
            backOneFrameButton.Visibility = ViewStates.Visible;

            if (!reloadFile) backOneFrameButton.Click += (a, b) =>
            {
                if (exoPlayer != null)
                {
                    // Steps back floor(1000 / fps) ms, e.g. 33 ms at 30 fps or 41 ms at 23.976
                    // fps.
                    exoPlayer.SeekTo(exoPlayer.CurrentPosition - (long)Math.Floor(1000d / videoMetadata.FrameRate));
                }

                UpdateSubtitleLine();
            };

            var forwardOneFrame = FindViewById<ImageButton>(Resource.Id.forwardOneFrame);
            forwardOneFrame.Enabled = false;
            forwardOneFrame.Alpha = Resources.GetInteger(Resource.Integer.exo_media_button_opacity_percentage_disabled) / 100f;
            forwardOneFrame.Visibility = ViewStates.Visible;

            if (!reloadFile) forwardOneFrame.Click += (a, b) =>
            {
                if (exoPlayer != null)
                {
                    // Steps forward by the same floored frame length.
                    exoPlayer.SeekTo(exoPlayer.CurrentPosition + (long)Math.Floor(1000d / videoMetadata.FrameRate));
                }

                UpdateSubtitleLine();
            };

            // On a rebuild, the stored video is probed, prepared, set to its saved play flag and
            // seeked to the saved window and position.
            if (reloadFile && beforePauseUri != null)
            {
                if (!string.IsNullOrEmpty(beforePauseUri.Path))
                {
                    GetVideoMetadata(beforePauseUri.Path);

                    PrepareExoPlayerFromFileUri(beforePauseUri);
                    exoPlayer.PlayWhenReady = prevPlayWhenReady;
                    exoPlayer.SeekTo(prevCurrentWindowIndex, prevCurrentPosition);
                    UpdateSubtitleLine();
                }
            }
        }

        /// <summary>
        /// The media source is created before the player check, and Prepare runs last, after
        /// playback is set to start and the frame buttons are enabled. The URI is remembered for
        /// resume and for style-driven re-renders.
        /// </summary>
        private void PrepareExoPlayerFromFileUri(Uri uri)
        {
            // Progressive extractor source for local files, with "CyvaRex" passed as the
            // user-agent string.
            IMediaSource mediaSource = new ExtractorMediaSource.Factory(new DefaultDataSourceFactory(this, "CyvaRex")).CreateMediaSource(uri);

            if (exoPlayer == null)
            {
                InitializeExoPlayer();
            }

            exoPlayer.PlayWhenReady = true;

            beforePauseUri = uri;

            var backOneFrameButton = FindViewById<ImageButton>(Resource.Id.backOneFrame);
            backOneFrameButton.Enabled = true;
            backOneFrameButton.Alpha = Resources.GetInteger(Resource.Integer.exo_media_button_opacity_percentage_enabled) / 100f;

            var forwardOneFrame = FindViewById<ImageButton>(Resource.Id.forwardOneFrame);
            forwardOneFrame.Enabled = true;
            forwardOneFrame.Alpha = Resources.GetInteger(Resource.Integer.exo_media_button_opacity_percentage_enabled) / 100f;

            exoPlayer.Prepare(mediaSource);
        }

        /// <summary>
        /// Releases and disposes the player, then nulls the field so the null checks elsewhere skip
        /// player work until a new one is built.
        /// </summary>
        private void ReleasePlayer()
        {
            if (exoPlayer != null)
            {
                exoPlayer.Release();
                exoPlayer.Dispose();
                exoPlayer = null;
                _videoView.Player = null;
            }
        }
    }
}
