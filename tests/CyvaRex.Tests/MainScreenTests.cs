/*
 * Drives the start screen. It opens a subtitle, or a video's subtitle track, from the file picker
 * and refuses picks that cannot be opened. It creates new files after checking the name, and keeps
 * the recent-file history. It also covers the about dialog, the default storage folder, ad removal
 * through in-app billing, the crash log shown on the next start, and the storage roots read from
 * the environment.
 */
using System;
using System.IO;
using System.Linq;
using Android.Gms.Ads;
using Android.Widget;
using Compass.FilePicker;
using CyvaRex.Helpers;
using CyvaRex.Subtitle;
using Plugin.InAppBilling;
using Plugin.InAppBilling.Abstractions;
using StandIn;
using Xunit;

namespace CyvaRex.Tests
{
    public class MainScreenTests
    {
        [Fact]
        public void OpensASubtitleOrTheTrackOfAVideoFromThePicker()
        {
            Phone.StartedBefore();
            string dir = Directory.CreateDirectory(Path.Combine(Host.DeviceDir, "subs")).FullName;
            // The picker for opening files starts in this folder.
            Settings.FilePickerLocation = dir;
            // The subs folder is created above because Device.File makes no folders.
            string file = Device.File("subs/one.srt", "1\n00:00:01,000 --> 00:00:02,000\nHi\n");

            Phone.Menu(Resource.Id.menuNewSub);
            var picker = Assert.IsType<FilePickerActivity>(Host.Top);
            Assert.Equal((dir, FilePickerMode.File), (picker.InitialDirectory, picker.Mode));
            Assert.Equal(new[] { ".ass", ".srt", ".vtt", ".mp4", ".mkv", ".avi" }, picker.Filter);
            Assert.Contains("one.srt", Phone.Screen);
            Phone.Pick(file);
            Assert.Equal("one.srt", Assert.IsType<EditorList>(Host.Top).Title);

            Phone.StartedBefore();
            string video = Path.Combine(Host.DeviceDir, "movie.mkv");
            // Four seconds of black 64x48 video plus Device.Ass as an ASS subtitle stream, both
            // mapped into one .mkv.
            Device.Ffmpeg($"-f lavfi -i color=c=black:s=64x48:d=4 -i \"{Device.File("t.ass", Device.Ass)}\" -map 0 -map 1 -c:v mpeg4 -c:s ass \"{video}\"");
            Phone.Menu(Resource.Id.menuNewSub);
            Phone.Pick(video);
            var editor = Assert.IsType<EditorList>(Host.Top);
            // The title is the video's name with .ass, and the rows come from the extracted track.
            Assert.Equal("movie.ass", editor.Title);
            Assert.Contains("Hello, world", Phone.Screen);
        }

        [Fact]
        public void SaysWhenThePickedFileCannotBeOpened()
        {
            Phone.StartedBefore();
            string plain = Path.Combine(Host.DeviceDir, "plain.mp4");
            // Video only, with no subtitle stream: opening fails with a toast and the main screen
            // stays.
            Device.Ffmpeg($"-f lavfi -i color=c=black:s=64x48:d=1 -c:v mpeg4 \"{plain}\"");
            Phone.Menu(Resource.Id.menuNewSub);
            Phone.Pick(plain);
            Assert.Equal("Could not extract subtitle from the video", Host.LastToast);
            Assert.IsType<MainActivity>(Host.Top);

            Phone.Menu(Resource.Id.menuNewSub);
            // A folder picked in file mode is refused.
            Phone.Pick(Host.DeviceDir);
            Assert.Equal("Invalid file", Phone.Dialog.Message);
        }

        [Theory]
        [InlineData("new.ass", SubtitleFormat.AdvancedSubStationAlpha)]
        [InlineData("new.srt", SubtitleFormat.SubRipText)]
        [InlineData("new.vtt", SubtitleFormat.WebVideoTextTracks)]
        public void CreatesANewFile(string name, SubtitleFormat format)
        {
            Phone.StartedBefore();
            Phone.Menu(Resource.Id.menuOpenSub);
            // A new file starts with picking a folder, then typing a name.
            Assert.Equal(FilePickerMode.Directory, Assert.IsType<FilePickerActivity>(Host.Top).Mode);
            Phone.Pick(Host.DeviceDir);
            Phone.Field<EditText>(Resource.Id.TheEditTextDialogField).Text = name;
            Phone.Press();

            string path = Path.Combine(Host.DeviceDir, name);
            Assert.Equal(name, Assert.IsType<EditorList>(Host.Top).Title);
            var data = Device.Read(path);
            Assert.Equal(format, data.Format);
            // A new file holds one empty line, and an .ass file also gets a single Default style.
            Assert.Equal("", Assert.Single(data.Items).Text);
            if (format == SubtitleFormat.AdvancedSubStationAlpha)
                Assert.Equal("Default", Assert.Single(data.Styles).Name);
        }

        [Fact]
        public void RefusesABadNewFileNameAndAsksAgain()
        {
            Phone.StartedBefore();
            Device.File("taken.ass", Device.Ass);
            // Each bad name shows its toast and leaves the name prompt open. Negative then closes
            // the prompt before the next try.
            foreach (var (name, toast) in new[] { ("", "Invalid filename"), ("a/b.ass", "Invalid filename"), ("taken.ass", "A file with the same name already exists"), ("new.txt", "Obreza Subtitle Editor can only create new .ass, .srt, and .vtt subtitle files") })
            {
                Phone.Menu(Resource.Id.menuOpenSub);
                Phone.Pick(Host.DeviceDir);
                Phone.Field<EditText>(Resource.Id.TheEditTextDialogField).Text = name;
                Phone.Press();
                Assert.Equal(toast, Host.LastToast);
                Assert.NotNull(Phone.Field<EditText>(Resource.Id.TheEditTextDialogField));
                Phone.Press(Android.Content.DialogButtonType.Negative);
            }
            // The refused .txt name was not created.
            Assert.False(File.Exists(Path.Combine(Host.DeviceDir, "new.txt")));

            Phone.Menu(Resource.Id.menuOpenSub);
            // A folder that does not exist is refused.
            Phone.Pick(Path.Combine(Host.DeviceDir, "nowhere"));
            Assert.Equal("Invalid directory", Phone.Dialog.Message);
        }

        [Fact]
        public void KeepsTheFileHistory()
        {
            Phone.StartedBefore();
            string first = Device.File("first.srt", "1\n00:00:01,000 --> 00:00:02,000\nOne\n");
            string second = Device.File("second.srt", "1\n00:00:01,000 --> 00:00:02,000\nTwo\n");
            // Opening first, second, first leaves first at the front only once: the history is
            // newest first, with no duplicates.
            foreach (string file in new[] { first, second, first })
            {
                Phone.Start(file);
                // Back, then Negative, leaves each editor without saving and returns to the main
                // screen.
                Host.Top.OnBackPressed();
                Phone.Press(Android.Content.DialogButtonType.Negative);
            }

            var main = Assert.IsType<MainActivity>(Host.Top);
            Assert.Equal(new[] { first, second }, Settings.FileHistoryList);
            var list = main.FindViewById<ListView>(Resource.Id.listFileHistory);
            Assert.Contains("first.srt | " + Host.DeviceDir + "/", Phone.Screen);
            Assert.DoesNotContain("There are no recently opened", Phone.Screen);

            // Row 1 is second, and opening it moves it to the front.
            list.PerformItemClick(list.GetChildAt(1), 1, 1);
            Phone.Idle();
            Assert.Equal("second.srt", Host.Top.Title);
            Host.Top.OnBackPressed();
            Phone.Press(Android.Content.DialogButtonType.Negative);

            Assert.Equal(new[] { second, first }, Settings.FileHistoryList);
            File.Delete(first);
            // Row 1 is now first, which was deleted, so the dialog says so and the entry leaves
            // the history.
            list.PerformItemClick(list.GetChildAt(1), 1, 1);
            Phone.Idle();
            Assert.Equal("The file no longer exists", Phone.Dialog.Message);
            Assert.Equal(new[] { second }, Settings.FileHistoryList);
            Phone.Press();

            Phone.Menu(Resource.Id.menuDeleteHistory);
            Assert.Empty(Settings.FileHistoryList);
            Assert.Contains("There are no recently opened", Phone.Screen);
            Assert.Equal(1, InterstitialAd.Shown);
        }

        [Fact]
        public void ShowsAboutWithTheVersionAndHandsOnTheWebsite()
        {
            Phone.StartedBefore();
            Phone.Menu(Resource.Id.menuAbout);
            Assert.Contains("Obreza Subtitle Editor 3.0.0", Phone.Dialog.Message);
            // Neutral hands the website to an outside intent, and the main screen stays.
            Phone.Press(Android.Content.DialogButtonType.Neutral);
            Assert.Equal("https://www.ixsalio.example/cyvarex", Host.OutsideIntents.Single().Data.ToString());
            Assert.IsType<MainActivity>(Host.Top);
        }

        [Fact]
        public void SetsTheDefaultStorageFolder()
        {
            Phone.StartedBefore();
            string before = Settings.FilePickerLocation;
            Phone.Menu(Resource.Id.menuSetStorageDirectory);
            // The prompt starts with the current folder.
            Assert.Equal(before, Phone.Field<EditText>(Resource.Id.TheEditTextDialogField).Text);
            Phone.Field<EditText>(Resource.Id.TheEditTextDialogField).Text = Path.Combine(Host.DeviceDir, "nowhere");
            Phone.Press();
            Assert.Equal("The directory does not exist", Phone.Dialog.Message);
            Phone.Press();
            // A folder that does not exist leaves the setting as it was.
            Assert.Equal(before, Settings.FilePickerLocation);

            Phone.Menu(Resource.Id.menuSetStorageDirectory);
            Phone.Field<EditText>(Resource.Id.TheEditTextDialogField).Text = Host.DeviceDir;
            Phone.Press();
            // An existing folder is kept and becomes the picker's start folder.
            Assert.Equal(Host.DeviceDir, Settings.FilePickerLocation);
            Phone.Menu(Resource.Id.menuNewSub);
            Assert.Equal(Host.DeviceDir, Assert.IsType<FilePickerActivity>(Host.Top).InitialDirectory);
        }

        [Fact]
        public void RemovesAdsOnlyWhenPaid()
        {
            const string productId = "com.renvarex.cyvarex.remove_ads_1.0";
            Phone.StartedBefore();
            Phone.Menu(Resource.Id.menuRemoveAd);
            // With no product in the store, buying fails with this dialog.
            Assert.Equal("Unable to purchase the item.", Phone.Dialog.Message);
            Phone.Press();

            Store.AddProduct(new InAppBillingProduct { ProductId = productId, LocalizedPrice = "€1.99" });
            // A purchase already in the Purchased state is found and restored rather than bought
            // again.
            Store.AddPurchase(new InAppBillingPurchase { ProductId = productId, State = PurchaseState.Purchased });
            Phone.Menu(Resource.Id.menuRemoveAd);
            Assert.StartsWith("Purchase restored!", Phone.Dialog.Message);
            Phone.Press();

            // After the next start the app is licensed: there is no banner view and no remove-ads
            // item, while the other items stay.
            var main = Assert.IsType<MainActivity>(Phone.Start());
            Assert.True(main.IsLicensed);
            Assert.Null(main.FindViewById<AdView>(Resource.Id.adView));
            Assert.Null(Host.Menu().FindItem(Resource.Id.menuRemoveAd));
            Assert.NotNull(Host.Menu().FindItem(Resource.Id.menuAbout));
        }

        [Fact]
        public void KeepsTheCrashLogForTheNextStart()
        {
            Phone.StartedBefore();
            Phone.Start(Device.File("a.srt", "1\n00:00:01,000 --> 00:00:02,000\nOne\n"));
            Assert.IsType<EditorList>(Host.Top);
            // An exception thrown in posted work is written to crash.txt in ExtDataDir.
            Host.Post(() => throw new InvalidOperationException("boom"));
            Phone.Idle();
            string crash = Path.Combine(AndroidHelper.ExtDataDir, "crash.txt");
            Assert.Contains("boom", File.ReadAllText(crash));

            Phone.Start();
            Assert.Equal("Crash", Phone.Dialog.Title);
            // Confirming deletes crash.txt and keeps a copy as an ObmeRexLog-*.txt file, which the
            // next dialog names.
            Phone.Press();
            Assert.False(File.Exists(crash));
            string saved = Assert.Single(Directory.GetFiles(AndroidHelper.ExtDataDir, "ObmeRexLog-*.txt"));
            Assert.Contains(saved, Phone.Dialog.Message);

            Host.Post(() => throw new InvalidOperationException("again"));
            Phone.Idle();
            Phone.Start();
            // Negative also deletes crash.txt.
            Phone.Press(Android.Content.DialogButtonType.Negative);
            Assert.False(File.Exists(crash));
        }

        [Fact]
        public void ListsTheStorageRoots()
        {
            Device.Fresh();
            // Each colon-separated entry becomes a root after the primary one, which lies under
            // the device folder and alone ends in a slash.
            Environment.SetEnvironmentVariable("SECONDARY_STORAGE", "/mnt/sdcard1:/mnt/usb");
            string[] roots = StorageUtil.GetStorageDirectories(Android.App.Application.Context);
            Assert.Equal(new[] { Path.Combine(Host.DeviceDir, "storage/emulated/0/"), "/mnt/sdcard1", "/mnt/usb" }, roots);
        }
    }
}
