/*
 * Main screen of the subtitle editor: it settles the licence state at startup, builds the
 * ad-supported or ad-free layout, and sends the user on to the editor activity with a chosen,
 * newly created, video-extracted or incoming file. OnCreate starts a background task that checks
 * in-app purchases and, failing that, asks an external licence-verifying app whose answer comes
 * back through OnActivityResult. Both routes end in SetupLayoutWithAds or SetupLayoutWithoutAds,
 * which set _layoutLoaded and then call InitPermissions, which calls RedirectToEditor once storage
 * permissions are settled. IsLicensed picks the menu, gates the interstitial ad and is passed to
 * every EditorList launch as the "isLicensed" extra.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Ads;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Plugin.InAppBilling;
using Plugin.InAppBilling.Abstractions;
using Compass.FilePicker;
using AndroidX.AppCompat.App;
using CyvaRex.FFMpeg;
using CyvaRex.FFMpeg.Core;
using CyvaRex.Helpers;
using CyvaRex.Serialization;
using CyvaRex.Subtitle;
using Plugin.CurrentActivity;
using File = System.IO.File;

namespace CyvaRex
{
    /// <summary>
    /// Handling screen size and orientation changes in place keeps rotation from recreating the
    /// activity, so the licence check in OnCreate does not run again. The intent filter lets the
    /// app be opened for file-scheme paths ending in .ass, .srt or .vtt.
    /// </summary>
    [Activity(Label = "Obreza Subtitle Editor", MainLauncher = true, Icon = "@mipmap/ic_launcher", ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    [IntentFilter(new[] {"android.intent.action.VIEW"},
        Categories = new[] {"android.intent.category.DEFAULT", "android.intent.category.BROWSABLE"},
        DataMimeType = "text/*",
        DataScheme = "file",
        DataHost = "*",
        DataPathPatterns = new[] { ".*\\\\.ass", ".*\\\\.srt", ".*\\\\.vtt" })]
    public class MainActivity : AppCompatActivity, IInterstitialAdDisplayer, IPersistentLicenseData
    {
        // Set by either layout setup method on the UI thread and polled by the background task in
        // OnCreateOptionsMenu before it inflates a menu.
        private bool _layoutLoaded;
        // Path of the file this activity was launched to view, or null on a normal launch;
        // RedirectToEditor opens it once permissions are settled.
        private string _intentRedirectTo;
        // Filled by the startup billing check so the first-run welcome text can show the localized
        // price; it stays null if billing fails, and a fixed fallback price is shown instead.
        private InAppBillingProduct productInfo;

        // Created only in SetupLayoutWithAds, so it stays null when licensed; every use is guarded
        // by !IsLicensed.
        public InterstitialAd InterstitialAd { get; set; }
        // Decided once at startup, or by the verification result for request code 10850; a
        // purchase made later only takes effect after a restart.
        public bool IsLicensed { get; set; }

        // No content view is set here, because the layout depends on the licence result and is set
        // later from the background task.
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // Registers this activity with the plugin the billing library relies on to find the
            // foreground activity.
            CrossCurrentActivity.Current.Activity = this;

            // Forcing the invariant culture on new and current threads keeps numbers and times
            // formatted and parsed the same on any device; under a German locale, for example, 1.5
            // would otherwise become "1,5".
            var culture = CultureInfo.InvariantCulture;
            CultureInfo.DefaultThreadCurrentCulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;

            Library.Init();
            // Reads the singleton and discards it, so any work done on first access happens during
            // startup rather than when fonts are first needed.
            var _ = FontManager.Instance;

            // Null on a normal launch, since Intent.Data is then null.
            _intentRedirectTo = Intent?.Data?.Path;
            // Runs off the UI thread because connecting to the billing service and querying it are
            // awaited network calls; UI work is posted back through the layout setup methods.
            Task.Run(async () =>
            {
                var stopWatch = new System.Diagnostics.Stopwatch();
                stopWatch.Start();

                // Waits at most five seconds for an activity to be registered; OnCreate assigns
                // one just above, so the loop normally ends at once.
                while (CrossCurrentActivity.Current.Activity == null)
                {
                    if (stopWatch.Elapsed.TotalSeconds >= 5)
                        break;
                }

                stopWatch.Stop();

                bool isLicensed = false;
                try
                {
                    try
                    {
                        // Connect to Play Store and check for the new product info
                        string productId = "com.renvarex.cyvarex.remove_ads_1.0";
                        // Returning when the connection fails still runs the finally block, so the
                        // billing client is disconnected.
                        if (await CrossInAppBilling.Current.ConnectAsync())
                        {
                            var products = await CrossInAppBilling.Current.GetProductInfoAsync(ItemType.InAppPurchase, productId);
                            // First throws if no product comes back; the inner catch then treats
                            // the user as unlicensed.
                            productInfo = products.First();

                            var purchases = await CrossInAppBilling.Current.GetPurchasesAsync(ItemType.InAppPurchase);

                            // Licensed when any in-app purchase carries this product id.
                            if (purchases != null && purchases.Any(p => p.ProductId == productId))
                            {
                                isLicensed = true;
                            }
                            else
                            {
                                isLicensed = false;
                            }
                        }
                        else
                        {
                            return;
                        }
                    }
                    catch
                    {
                        isLicensed = false;
                    }
                }
                finally
                {
                    // Runs on success, failure and the early return, so the billing connection is
                    // always closed.
                    await CrossInAppBilling.Current.DisconnectAsync();
                }

                if (!isLicensed)
                {
                    // With no purchase found, a separately installed licence app gets a chance to
                    // vouch for the user; its answer arrives in OnActivityResult under request
                    // code 10850.
                    if (Settings.IsLicenseAppInstalled)
                    {
                        var intent = new Intent(Intent.ActionMain);
                        intent.SetComponent(new ComponentName("com.renvarex.cyvaRexLicense",
                            "com.renvarex.cyvaRexLicense.VerifyLicense"));
                        intent.PutExtra("verify", true);
                        StartActivityForResult(intent, 10850);
                    }
                    else
                    {
                        // Neither billing nor a licence app: the ad-supported layout is built.
                        IsLicensed = false;
                        SetupLayoutWithAds();
                    }
                }
                else
                {
                    IsLicensed = true;
                    SetupLayoutWithoutAds();
                }
            });
        }


        // Rebuilds the history list on each return to this screen so removed or newly opened files
        // show up; event handlers are not re-registered here.
        protected override void OnResume()
        {
            CreateHistoryFileList(false);
            base.OnResume();
        }

        // Binds the file history to the list view and shows the "no history" text only when the
        // list is empty. registerEvents is true only right after SetContentView, when the list
        // view is new.
        private void CreateHistoryFileList(bool registerEvents = true)
        {
            var listView = FindViewById<ListView>(Resource.Id.listFileHistory);

            // The list view is null until a layout has been set, for example when OnResume runs
            // before the licence check has finished.
            if (listView == null)
                return;

            var fileHistoryList = Settings.FileHistoryList;
            var fileHistoryListAdapter = new FileHistoryListAdapter(this, fileHistoryList);
            listView.Adapter = fileHistoryListAdapter;

            // Removing the handler before adding it keeps a second call from firing
            // Listview_ItemClick twice per tap.
            if (registerEvents)
            {
                listView.ItemClick -= Listview_ItemClick;
                listView.ItemClick += Listview_ItemClick;
            }

            var noFileHistoryTextView = FindViewById<TextView>(Resource.Id.textViewSubtitleFilesNoHistory);
            noFileHistoryTextView.Enabled = fileHistoryList.Count == 0;
            noFileHistoryTextView.Visibility = fileHistoryList.Count == 0 ? ViewStates.Visible : ViewStates.Invisible;
        }

        // Opens the tapped history file in the editor, or drops the entry when the file has gone.
        private void Listview_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // Relies on the adapter showing entries in the same order as Settings.FileHistoryList,
            // so the tap position indexes the same file.
            string clickedFile = Settings.FileHistoryList[e.Position];

            if (!File.Exists(clickedFile))
            {
                var lv = FindViewById<ListView>(Resource.Id.listFileHistory);
                if (lv != null)
                {
                    // The list is read, trimmed and assigned back to Settings so the change goes
                    // through its setter, and the view is then rebound; with entries [a, b, c] and
                    // position 1 missing, the list becomes [a, c].
                    RunOnUiThread(() =>
                    {
                        var fileHistoryList = Settings.FileHistoryList;
                        fileHistoryList.RemoveAt(e.Position);
                        Settings.FileHistoryList = fileHistoryList;
                        CreateHistoryFileList(false);
                    });
                }
                
                AndroidHelper.MessageBox(this, "Error", "The file no longer exists");

                return;
            }

            // The editor receives the path and the licence flag as intent extras.
            var intent = new Intent(this, typeof(EditorList));
            intent.PutExtra("subtitleFile", clickedFile);
            intent.PutExtra("isLicensed", IsLicensed);
            StartActivity(intent);
        }


        // The menu depends on IsLicensed, which may not be known yet when Android asks for it, so
        // items are inflated later into the same menu object and the base result is returned
        // immediately.
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            Task.Factory.StartNew(() =>
            {
                // Spins on the worker task until a layout setup method sets _layoutLoaded;
                // inflation itself must run on the UI thread.
                while (!_layoutLoaded){}
                RunOnUiThread(() =>
                {
                    var inflater = new MenuInflater(this);
                    inflater.Inflate(IsLicensed
                        ? Resource.Menu.activity_main_licensed_menu
                        : Resource.Menu.activity_main_menu, menu);
                });
            });
            return base.OnCreateOptionsMenu(menu);
        }

        // Each case starts a picker, dialog or purchase; results of the pickers come back in
        // OnActivityResult under the request code given here.
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.menuOpenSub:
                    var intent = new Intent(this, typeof(FilePickerActivity));
                    intent.PutExtra("directory_name", "");
                    intent.PutExtra("initial_directory", Settings.FilePickerLocation);
                    intent.PutExtra("mode", 2);
                    // Request code 2: OnActivityResult passes the picked path to
                    // CreateNewFileDialog, which requires it to be an existing directory.
                    StartActivityForResult(intent, 2);
                    break;
                case Resource.Id.menuNewSub:
                    var intent2 = new Intent(this, typeof(FilePickerActivity));
                    // The extension filter is serialized into one string extra for the picker; the
                    // video extensions let a subtitle be pulled from a video file.
                    var filter2 =
                        StringSerializer.SerializeAsString(new[]
                        {
                            ".ass",
                            ".srt",
                            ".vtt",
                            ".mp4",
                            ".mkv",
                            ".avi"
                        });

                    intent2.PutExtra("directory_name", "");
                    intent2.PutExtra("initial_directory", Settings.FilePickerLocation);
                    intent2.PutExtra("mode", 1);
                    intent2.PutExtra("filter", filter2);
                    // Request code 1: OnActivityResult opens the picked file, extracting a
                    // subtitle first when it is a video.
                    StartActivityForResult(intent2, 1);
                    break;
                // Clearing history is one of the places the interstitial ad is shown on the
                // ad-supported layout.
                case Resource.Id.menuDeleteHistory:
                    Settings.FileHistoryList = new List<string>();
                    CreateHistoryFileList(false);
                    // InterstitialAd and its listener exist only when SetupLayoutWithAds ran,
                    // which is the case whenever IsLicensed is false after startup.
                    if (!IsLicensed)
                    {
                        ((Helpers.AdListener) InterstitialAd.AdListener).Show();
                    }
                    break;
                case Resource.Id.menuAbout:
                    // The version name shown is read from the installed package at run time.
                    new AndroidX.AppCompat.App.AlertDialog.Builder(this).SetTitle("About").SetMessage($"\r\nObreza Subtitle Editor {ApplicationContext.PackageManager.GetPackageInfo(ApplicationContext.PackageName, 0).VersionName}\r\nCopyright (C) 2020 Renvarex. All rights reserved.\r\n\r\nPlease go to the website for more information.").SetPositiveButton("OK", (s, e) => { })
                        .SetNeutralButton("Website", (s, e) =>
                        {
                            var webIntent = new Intent(Intent.ActionView, Android.Net.Uri.Parse("https://www.ixsalio.example/cyvarex"));
                            StartActivity(webIntent);
                        }).Show();
                    break;
                case Resource.Id.menuSetStorageDirectory:
                    var setFilePickerDir = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
                    var setFilePickerDirView = LayoutInflater.Inflate(Resource.Layout.StringEntryDialog, null);
                    var setFilePickerDirEditText = setFilePickerDirView.FindViewById<EditText>(Resource.Id.TheEditTextDialogField);
                    setFilePickerDirEditText.Text = Settings.FilePickerLocation;
                    setFilePickerDir.SetView(setFilePickerDirView);
                    setFilePickerDir.SetMessage("Default Storage Directory:");
                    setFilePickerDir.SetPositiveButton(GetString(Resource.String.HintSetFilePickerPathSave), new EventHandler<DialogClickEventArgs>((s, e) =>
                    {
                        string newDir = setFilePickerDirEditText.Text;
                        // A directory that does not exist is refused, and the stored location
                        // keeps its old value.
                        if (!Directory.Exists(newDir))
                        {
                            AndroidHelper.MessageBox(this, "Error", "The directory does not exist");
                            return;
                        }

                        Settings.FilePickerLocation = newDir;
                    }));
                    setFilePickerDir.SetNegativeButton(GetString(Resource.String.HintSetFilePickerPathCancel), new EventHandler<DialogClickEventArgs>((s, e) => { ((AndroidX.AppCompat.App.AlertDialog) s).Dismiss(); }));
                    setFilePickerDir.Create().Show();
                    break;
                case Resource.Id.menuLoadedFonts:
                    var fontNames = new StringBuilder();
                    // An empty font map means subtitles are rendered with the system default
                    // fonts.
                    if (FontManager.Instance.FontMap.Count == 0)
                    {
                        fontNames.AppendLine("(There are no fonts loaded. The app will use default Android fonts to render subtitles.)");
                    }
                    else
                    {
                        foreach (var (fontName, typeface) in FontManager.Instance.FontMap)
                        {
                            fontNames.AppendLine($"{fontName} ({typeface.Style})");
                        }
                    }

                    // Tells the user where .ttf files are read from; they are picked up on the
                    // next start, since the font manager is touched in OnCreate.
                    fontNames.Append("\nTo install fonts, put your .ttf files at \"" + AndroidHelper.ExtDataDir + "\" and then reload the application.");

                    AndroidHelper.MessageBox(this, "Loaded Fonts", fontNames.ToString());
                    break;
                case Resource.Id.menuRemoveAd:
                    PurchaseRemoveAds();
                    break;
            }
            return base.OnOptionsItemSelected(item);
        }

        // Restores or buys the ad-removal product; either way the user is told to restart, because
        // IsLicensed is only decided at startup.
        private void PurchaseRemoveAds()
        {
            // Runs on the UI thread because the purchase flow shows platform UI and the message
            // boxes need the activity.
            RunOnUiThread(async () =>
            {
                try
                {
                    string productId = "com.renvarex.cyvarex.remove_ads_1.0";
                    if (await CrossInAppBilling.Current.ConnectAsync())
                    {
                        // Check if the user already purchased either of each items.
                        var purchases = await CrossInAppBilling.Current.GetPurchasesAsync(ItemType.InAppPurchase);

                        // An existing purchase in the Purchased state counts as restored, and no
                        // new purchase is started.
                        if (purchases != null && purchases.Any(p => p.ProductId == productId && p.State == PurchaseState.Purchased))
                        {
                            AndroidHelper.MessageBox(this, "Success", "Purchase restored! Restart the application for the license to take effect. If the ads still persist, please contact the developer for help or refund.");
                            return;
                        }

                        // A null purchase is treated as failure; exceptions from the flow,
                        // including a cancelled purchase, go to the catch and are shown in an
                        // error box.
                        InAppBillingPurchase purchase = await CrossInAppBilling.Current.PurchaseAsync(productId, ItemType.InAppPurchase, "apppayload");

                        if (purchase == null)
                        {
                            AndroidHelper.MessageBox(this, "Error", "Unable to purchase the item.");
                        }
                        else
                        {
                            AndroidHelper.MessageBox(this, "Success", "Purchase successful! Restart the application for the license to take effect. If the ads still persist, please contact the developer for help or refund.");
                        }
                    }
                    else
                    {
                        AndroidHelper.MessageBox(this, "Error", "Cannot connect to the server.");
                    }
                }
                catch (Exception ex)
                {
                    AndroidHelper.ErrorBox(this, ex, false);
                }
                finally
                {
                    // Disconnects on every path, including the early return after a restore.
                    await CrossInAppBilling.Current.DisconnectAsync();
                }
            });
        }

        // Dispatches picker and licence-verification results by request code: 1 opens a file, 2
        // creates a new file in a directory, and 10850 sets the licence and builds the layout.
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            // Every result is passed to the billing plugin first, whatever its request code.
            InAppBillingImplementation.HandleActivityResult(requestCode, resultCode, data);
            switch (requestCode)
            {
                // Canceled and FirstUser are ignored; any other result code other than Ok throws.
                case 1:
                    switch (resultCode)
                    {
                        case Result.Canceled:
                            break;
                        case Result.FirstUser:
                            break;
                        case Result.Ok:
                            // The picker returns its choice under "selected_dir" even when a file
                            // was picked.
                            string path = data.GetStringExtra("selected_dir");
                            if (!File.Exists(path))
                            {
                                AndroidHelper.MessageBox(this, "Error", "Invalid file");
                                return;
                            }

                            // The extension test ignores case, so "clip.MKV" counts as video and
                            // goes through extraction rather than straight to the editor.
                            if (new[] {".mp4", ".mkv", ".avi"}.Contains(Path.GetExtension(path).ToLower()))
                            {
                                // The blocking spinner is shown first; the extraction is then
                                // posted as a separate UI action that awaits ConvertFileAsync and
                                // dismisses the spinner when it completes.
                                RunOnUiThread(() =>
                                {
                                    var progress = new ProgressDialog(this);
                                    progress.Indeterminate = true;
                                    progress.SetProgressStyle(ProgressDialogStyle.Spinner);
                                    progress.SetMessage("Processing video...");
                                    progress.SetCancelable(false);
                                    progress.Show();

                                    RunOnUiThread(async () =>
                                    {
                                        string subtitleFile = await SubtitleExtractor.ConvertFileAsync(path);
                                        progress.Dismiss();
                                        // A null or empty path means no subtitle could be
                                        // extracted, and the editor is not opened.
                                        if (string.IsNullOrEmpty(subtitleFile))
                                        {
                                            Toast.MakeText(this, "Could not extract subtitle from the video", ToastLength.Long).Show();
                                        }
                                        else
                                        {
                                            var intent = new Intent(this, typeof(EditorList));
                                            intent.PutExtra("subtitleFile", subtitleFile);
                                            intent.PutExtra("isLicensed", IsLicensed);
                                            StartActivity(intent);
                                        }
                                    });
                                });
                                break;
                            }

                            // Subtitle files go straight to the editor with the picked path.
                            var intent2 = new Intent(this, typeof(EditorList));
                            intent2.PutExtra("subtitleFile", path);
                            intent2.PutExtra("isLicensed", IsLicensed);
                            StartActivity(intent2);

                            break;
                        default:
                            throw new ArgumentOutOfRangeException(nameof(resultCode));
                    }
                    break;
                // The path from this picker names the directory where the new file will be
                // created.
                case 2:
                    switch (resultCode)
                    {
                        case Result.Canceled:
                            break;
                        case Result.FirstUser:
                            break;
                        case Result.Ok:
                            string path = data.GetStringExtra("selected_dir");
                            CreateNewFileDialog(path);
                            break;
                        default:
                            throw new ArgumentOutOfRangeException(nameof(resultCode));
                    }
                    break;
            }

            // Result from the external licence app started in OnCreate.
            if (requestCode == 10850)
            {
                try
                {
                    // Reads the licence app's answer, defaulting to unlicensed when the extra is
                    // absent; a null data intent throws here and the catch falls back to ads.
                    IsLicensed = data.GetBooleanExtra("isVerified", false);

                    if (IsLicensed)
                    {
                        SetupLayoutWithoutAds();
                    }
                    else
                    {
                        SetupLayoutWithAds();
                    }
                }
                catch
                {
                    // Any failure in reading the result leaves the user unlicensed with the
                    // ad-supported layout.
                    IsLicensed = false;
                    SetupLayoutWithAds();
                }
            }
            
            base.OnActivityResult(requestCode, resultCode, data);
        }

        // Asks for a file name and creates a starter subtitle in selectedPath, then opens it in
        // the editor. Each rejected name shows a toast and reopens this dialog, so the user stays
        // in the loop until a valid name is entered or the dialog is cancelled.
        private void CreateNewFileDialog(string selectedPath)
        {
            // A path that is not an existing directory ends the flow before any dialog is shown.
            if (!Directory.Exists(selectedPath))
            {
                AndroidHelper.MessageBox(this, "Error", "Invalid directory");
                return;
            }

            var newFileDialog = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
            var newFileDialogView = LayoutInflater.Inflate(Resource.Layout.StringEntryDialog, null);
            var newFileNameEditText = newFileDialogView.FindViewById<EditText>(Resource.Id.TheEditTextDialogField);
            newFileNameEditText.Text = "";
            newFileDialog.SetView(newFileDialogView);
            newFileDialog.SetMessage("Enter the name of the new subtile file");
            newFileDialog.SetPositiveButton(GetString(Resource.String.HintSetFilePickerPathSave), new EventHandler<DialogClickEventArgs>((s, e) =>
            {
                // Posted as an async UI action so the spinner can be shown while the file is
                // written.
                RunOnUiThread(async () =>
                {
                    var progress = new ProgressDialog(this);
                    progress.Indeterminate = true;
                    progress.SetProgressStyle(ProgressDialogStyle.Spinner);
                    progress.SetMessage("Creating file...");
                    progress.SetCancelable(false);
                    progress.Show();
                    try
                    {
                        string filename = newFileNameEditText.Text;
                        string newFile = Path.Combine(selectedPath, filename);
                        // Empty names and names with characters from Path.GetInvalidFileNameChars,
                        // such as '/', are refused; "part/1.srt" is rejected here.
                        if (string.IsNullOrEmpty(filename) || filename.Any(f => Path.GetInvalidFileNameChars().Contains(f)))
                        {
                            progress.Dismiss();
                            Toast.MakeText(this, "Invalid filename", ToastLength.Short).Show();
                            CreateNewFileDialog(selectedPath);
                            return;
                        }

                        // Existing files are never overwritten.
                        if (File.Exists(newFile))
                        {
                            progress.Dismiss();
                            Toast.MakeText(this, "A file with the same name already exists", ToastLength.Short).Show();
                            CreateNewFileDialog(selectedPath);
                            return;
                        }

                        // Lowercasing lets "Episode1.ASS" pass as ".ass"; "notes.txt" fails the
                        // check and reopens the dialog.
                        string ext = Path.GetExtension(newFile).ToLower();
                        if (!new[] {".ass", ".srt", ".vtt"}.Contains(ext))
                        {
                            progress.Dismiss();
                            Toast.MakeText(this, "Obreza Subtitle Editor can only create new .ass, .srt, and .vtt subtitle files", ToastLength.Short).Show();
                            CreateNewFileDialog(selectedPath);
                            return;
                        }


                        // The starter document holds default properties and styles and one empty
                        // dialogue line from 0 to 0, and its format follows the extension.
                        var subData = new SubtitleData
                        {
                            Properties = new SubtitleProperties(),
                            Styles = SubtitleStyle.DefaultStyles,
                            Items = new List<SubtitleItem>
                            {
                                new SubtitleItem
                                {
                                    StartTime = 0,
                                    EndTime = 0,
                                    Text = "",
                                    StyleName = "",
                                    EventType = EventType.Dialogue,
                                    Name = "",
                                    Effect = "",
                                    MarginL = 0.0f,
                                    MarginR = 0.0f,
                                    MarginV = 0.0f
                                }
                            },
                            Attachments = new List<SubtitleAttachment>(),
                            Format = ext.GetFormat()
                        };

                        // The write is awaited before the size check below, so the check sees the
                        // finished file.
                        await subData.WriteSubtitle(newFile);
                        progress.Dismiss();
                        // An empty file after writing is reported as a failure; if the file was
                        // never created, FileInfo.Length throws and the catch reports that
                        // instead.
                        if (new FileInfo(newFile).Length == 0)
                        {
                            AndroidHelper.ErrorBox(this, new Exception("Unable to write to file for unknown reasons"), false);
                            return;
                        }

                        // The new file opens in the editor like any other picked file.
                        var intent = new Intent(this, typeof(EditorList));
                        intent.PutExtra("subtitleFile", newFile);
                        intent.PutExtra("isLicensed", IsLicensed);
                        StartActivity(intent);
                    }
                    catch (Exception ex)
                    {
                        progress.Dismiss();
                        AndroidHelper.ErrorBox(this, ex, false);
                    }
                });
            }));
            // Cancel only closes the dialog; nothing is created.
            newFileDialog.SetNegativeButton(GetString(Resource.String.HintSetFilePickerPathCancel), new EventHandler<DialogClickEventArgs>((s, e) => { ((AndroidX.AppCompat.App.AlertDialog) s).Dismiss(); }));
            newFileDialog.Create().Show();
        }

        // Builds the ad-supported screen, loads the banner and an interstitial, then continues
        // startup with the permission check. Called from the startup task or the licence result,
        // so its work is posted to the UI thread.
        private void SetupLayoutWithAds()
        {
            RunOnUiThread(() =>
            {
                // Setting the content view first is what lets CreateHistoryFileList find the list
                // view and register its click handler.
                SetContentView(Resource.Layout.activity_main);

                CreateHistoryFileList(true);

                var adView = FindViewById<AdView>(Resource.Id.adView);
                var adBuilder = new AdRequest.Builder();
                adView.LoadAd(adBuilder.Build());

                // The interstitial is loaded now so it is ready when the menu or the listener asks
                // to show it.
                InterstitialAd = new InterstitialAd(this)
                {
                    AdUnitId = "ca-app-pub-XXXXXXXXXXXXXXXX/XXXXXXXXXX"
                };

                var ad2Builder = new AdRequest.Builder();
                InterstitialAd.LoadAd(ad2Builder.Build());
                // The listener is a Helpers.AdListener; the history-clear menu item casts it back
                // to that type to call Show.
                InterstitialAd.AdListener = new Helpers.AdListener(this);

                // Releases the menu-inflation task waiting in OnCreateOptionsMenu.
                _layoutLoaded = true;
                InitPermissions();
            });

        }

        // Licensed counterpart of SetupLayoutWithAds: same history setup, flag and permission
        // step, with no ad views.
        private void SetupLayoutWithoutAds()
        {
            RunOnUiThread(() =>
            {
                SetContentView(Resource.Layout.activity_main_licensed);

                CreateHistoryFileList(true);

                _layoutLoaded = true;
                InitPermissions();
            });
        }

        // Final startup step: with no incoming file it offers to keep or delete the last crash log
        // and shows the one-time welcome; with one, it opens that file in the editor.
        private void RedirectToEditor()
        {
            if (string.IsNullOrEmpty(_intentRedirectTo))
            {
                // A crash log left in the external data directory from an earlier session is
                // offered to the user on the next normal launch.
                var logPath = Path.Combine(AndroidHelper.ExtDataDir, "crash.txt");
                if (File.Exists(logPath))
                {
                    new AndroidX.AppCompat.App.AlertDialog.Builder(this).SetTitle("Crash")
                        .SetMessage($"The application crashed during the last session and saved a log file to \"{AndroidHelper.ExtDataDir}\". We strongly recommend you to send this log file to the developer. What would you like to do with it?")
                        .SetPositiveButton("Save", (a, b) =>
                        {
                            // The kept log is renamed with a timestamp and an 8-character key so
                            // later logs do not collide with it.
                            var outputFile = Path.Combine(AndroidHelper.ExtDataDir, $"ObmeRexLog-{DateTime.Now:yyyyMMdd-hhmmss}-{AndroidHelper.GetUniqueKey(8)}.txt");
                            File.Move(logPath, outputFile);
                            AndroidHelper.MessageBox(this, "Success", $"Successfully saved log file as \"{outputFile}\"");
                        }).SetNegativeButton("Ignore and Delete", (a, b) =>
                        {
                            File.Delete(logPath);
                        }).Show();
                }


                // The flag is stored before the dialog is shown, so the welcome appears once even
                // if it is dismissed in any way.
                if (!Settings.RanBefore)
                {
                    Settings.RanBefore = true;
                    new AndroidX.AppCompat.App.AlertDialog.Builder(this).SetTitle("Welcome!")
                        .SetMessage("Obreza Subtitle Editor is a subtitle editor which aims to support every features of the ASS standard. Most of the features are working except advanced text effects, complex vector drawings, and karaoke which cannot be properly rendered during preview. SRT and VTT files also work with this application. If you are familiar with Aegisub on your PC or Mac, you will find this application to be fairly easy to use. This application is ad-supported and you can remove all advertisements for just " + (productInfo == null ? "$1.49" : productInfo.LocalizedPrice) + ".")
                        .SetPositiveButton("OK", (a, b) => { }).SetNegativeButton("Remove Ads", (a, b) =>
                        {
                            PurchaseRemoveAds();
                        }).Show();
                }

                // A normal launch stays on this screen.
                return;
            }

            // The path from the launching intent goes to the editor like a file picked from
            // history.
            var intent = new Intent(this, typeof(EditorList));
            intent.PutExtra("subtitleFile", _intentRedirectTo);
            intent.PutExtra("isLicensed", IsLicensed);
            StartActivity(intent);
        }

        // Makes sure storage access is granted before RedirectToEditor opens any file; when a
        // request is needed, RedirectToEditor is called later from OnRequestPermissionsResult.
        private void InitPermissions()
        {
            RunOnUiThread(() =>
            {
                // Before API 23 storage permissions are granted at install time, so there is
                // nothing to request.
                if (Build.VERSION.SdkInt < BuildVersionCodes.M)
                {
                    RedirectToEditor();
                    return;
                }

                var permissions = new[]
                {
                    Android.Manifest.Permission.WriteExternalStorage,
                    Android.Manifest.Permission.ReadExternalStorage
                };

                // Both storage permissions must already be granted to skip the request.
                if (permissions.All(permission => CheckSelfPermission(permission) == Permission.Granted))
                {
                    RedirectToEditor();
                    return;
                }

                // The explanation box runs its callback when dismissed, and only then is the
                // system permission prompt shown, with request code 0.
                AndroidHelper.MessageBox(this, "Requesting Permissions", "Obreza Subtitle Editor is now going to request a set of permissions from you. The application needs those permissions in order to function.", null, () =>
                {
                    RunOnUiThread(() => { RequestPermissions(permissions, 0); });
                });
            });
        }

        // Continues startup after the permission prompt whatever the user chose; the grant results
        // are not inspected.
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            RunOnUiThread(() =>
            {
                RedirectToEditor();
            });
        }
    }
}
