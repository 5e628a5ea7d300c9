/*
 * Drives the editor screen as a user would. Open writes a file into the device folder, starts the
 * app on it and returns the EditorList, and Rows and Tap reach its event list. The tests edit an
 * event and the script properties, save and read the file back with Device.Read, export to SRT
 * after a warning, import, copy and manage attachments. They also wait out autosave and flip menu
 * settings. Phone.Idle follows actions whose effects are read next, so that posted work has run.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Android.Content;
using Android.Widget;
using CyvaRex.Helpers;
using CyvaRex.Subtitle;
using StandIn;
using Xunit;

namespace CyvaRex.Tests
{
    public class EditorTests
    {
        /// <summary>
        /// With the default content the rows are Device.Ass's three events, indexes 0 to 2.
        /// </summary>
        private static EditorList Open(string name = "a.ass", string content = Device.Ass)
        {
            Phone.StartedBefore();
            return Assert.IsType<EditorList>(Phone.Start(Device.File(name, content)));
        }

        /// <summary>
        /// Looked up on Host.Top each time, so it follows whichever screen is on top.
        /// </summary>
        private static ListView Rows => Host.Top.FindViewById<ListView>(Resource.Id.listView1);

        private static void Tap(int row)
        {
            Rows.PerformItemClick(Rows.GetChildAt(row), row, row);
            Phone.Idle();
        }

        [Fact]
        public void WarnsAboutManyShortLines()
        {
            var srt = new StringBuilder();
            // Worked line: i = 3 gives 00:00:01,500 --> 00:00:01,900, so every line lasts 400 ms
            // and a new one starts each half second.
            for (int i = 0; i < 100; i++)
                srt.Append($"{i + 1}\n00:00:{i / 2:00},{i % 2 * 500:000} --> 00:00:{i / 2:00},{i % 2 * 500 + 400:000}\nLine {i}\n\n");
            Open("many.srt", srt.ToString());
            Assert.Equal("Warning", Phone.Dialog.Title);
            // The warning does not stop the file from opening: all 100 lines are listed.
            Assert.Equal(100, Rows.ChildCount);
            // the (n + 1) / 4 position between two numbers: a quarter of the way from the 1st to the 2nd
            Assert.Equal(1.75, new double[] { 6, 5, 4, 3, 2, 1 }.FirstQuartile());
        }

        [Fact]
        public void EditsALineAndSavesIt()
        {
            var editor = Open();
            // Row 2 is the last event of Device.Ass, 0:00:05.10 to 1:02:03.45, with no style.
            Tap(2);
            Phone.Field<EditText>(Resource.Id.mainText).Text = "New, text";
            // Only the seconds and fraction fields change, so the start becomes 0:00:07.10 and the
            // end 1:02:03.25.
            Phone.Field<EditText>(Resource.Id.startTimeSec).Text = "07";
            Phone.Field<EditText>(Resource.Id.endTimeMsec).Text = "25";
            // Position 1 is Main, as the row checked below shows.
            Phone.Field<Spinner>(Resource.Id.styleSpinner).SetSelection(1);
            Phone.Field<EditText>(Resource.Id.nameText).Text = "Zoe";
            Phone.Field<EditText>(Resource.Id.effectText).Text = "Scroll";
            Phone.Field<EditText>(Resource.Id.layerIndexText).Text = "4";
            Phone.Field<EditText>(Resource.Id.marginVText).Text = "20";
            // Checking this turns the event from a Dialogue into a Comment.
            Phone.Field<CheckBox>(Resource.Id.isComment).Checked = true;
            Phone.Idle();
            Phone.Press();
            Assert.Contains(@"0:00:07.10 | 1:02:03.25 | New, text | Main | Zoe | Scroll", Phone.Screen);

            Phone.Menu(Resource.Id.menuSave);
            Assert.Equal("Saved!", Host.LastToast);
            Assert.Equal("Last saved 0 minutes ago", editor.SupportActionBar.Subtitle);
            // Saving also leaves backup.ass in ExtDataDir.
            Assert.True(File.Exists(Path.Combine(AndroidHelper.ExtDataDir, "backup.ass")));
            var line = Device.Read(Path.Combine(Host.DeviceDir, "a.ass")).Items[2];
            // Times come back in milliseconds: 7.10 s is 7100, and 1:02:03.25 is 3600000 + 120000
            // + 3250 = 3723250.
            Assert.Equal((7100, 3723250, "New, text", "Main", "Zoe", "Scroll", 4, 20f, EventType.Comment),
                (line.StartTime, line.EndTime, line.Text, line.StyleName, line.Name, line.Effect, line.Layer, line.MarginV, line.EventType));

            Tap(0);
            Phone.Field<EditText>(Resource.Id.mainText).Text = "Not kept";
            // A layer that is not a number makes the edit fail with a dialog. The row keeps its
            // old text, so the text typed alongside is dropped too.
            Phone.Field<EditText>(Resource.Id.layerIndexText).Text = "x";
            Phone.Press();
            Assert.Contains("not a valid number", Phone.Dialog.Message);
            Assert.Equal(@"Hello, world\Nsecond line", editor.FindViewById<ListView>(Resource.Id.listView1).GetChildAt(0).FindViewById<TextView>(Resource.Id.textview_content).Text);
        }

        [Fact]
        public void EditsThePropertiesAndSavesThem()
        {
            Open();
            Phone.Menu(Resource.Id.menuProperties);
            Phone.Field<EditText>(Resource.Id.titleText).Text = "New title";
            Phone.Field<EditText>(Resource.Id.translationText).Text = "Tia";
            // Emptying PlayResX drops the key from the file, as checked below.
            Phone.Field<EditText>(Resource.Id.playResX).Text = "";
            Phone.Field<Spinner>(Resource.Id.yCbCrMatrix).SetSelection(4);
            Phone.Field<Spinner>(Resource.Id.wrapStyle).SetSelection(2);
            Phone.Field<CheckBox>(Resource.Id.scaleBorderAndShadow).Checked = true;
            Phone.Press();
            Phone.Menu(Resource.Id.menuSave);

            string text = File.ReadAllText(Path.Combine(Host.DeviceDir, "a.ass"));
            Assert.Contains("Title: New title", text);
            Assert.Contains("Original Translation: Tia", text);
            Assert.Contains("YCbCr Matrix: PC.709", text);
            Assert.Contains("WrapStyle: 2", text);
            Assert.Contains("ScaledBorderAndShadow: yes", text);
            Assert.DoesNotContain("PlayResX", text);
        }

        [Fact]
        public void SavesAsAnotherFormatAfterTheCompatibilityWarning()
        {
            Open();
            string srt = Path.Combine(Host.DeviceDir, "b.srt");
            Phone.Menu(Resource.Id.menuSaveAs);
            Phone.Pick(srt);
            // Saving as .srt warns first, and the message names comments among what is lost.
            Assert.Equal("Compatibility Warning", Phone.Dialog.Title);
            Assert.Contains("comments", Phone.Dialog.Message);
            // Negative cancels, and no file is written.
            Phone.Press(DialogButtonType.Negative);
            Assert.False(File.Exists(srt));

            Phone.Menu(Resource.Id.menuSaveAs);
            Phone.Pick(srt);
            Phone.Press();
            // Two items: the Comment event does not survive the export, only the two Dialogue
            // lines.
            Assert.Equal(2, Device.Read(srt).Items.Count);
            Assert.Equal("Exported as " + srt, Host.LastToast);

            Host.Top.OnBackPressed();
            Assert.Equal(new[] { "Are you sure you want to exit the Editor?", "[Save and Exit]", "[Exit without Saving]", "[Cancel]" }, Phone.Dialog.Texts());
            // Neutral is Cancel, so the editor stays on top.
            Phone.Press(DialogButtonType.Neutral);
            var editor = Assert.IsType<EditorList>(Host.Top);

            // Exit without Saving: the editor's timers stop with it
            Host.Top.OnBackPressed();
            // Negative exits without saving and returns to MainActivity.
            Phone.Press(DialogButtonType.Negative);
            Assert.IsType<MainActivity>(Host.Top);
            // The timers are private fields read by reflection, so renaming any of them breaks
            // this check.
            Assert.All(new[] { "videoRenderTimer", "autosaveTimer", "autosaveLastTimer" },
                name => Assert.False(((System.Timers.Timer)typeof(EditorList).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(editor)).Enabled));
        }

        [Fact]
        public void AutosavesAtTheIntervalSet()
        {
            Open();
            Phone.Menu(Resource.Id.autosaveInterval);
            Phone.Field<EditText>(Resource.Id.textPromptInput).Text = "1";
            Phone.Press();
            Assert.Equal(1, Settings.AutosaveInterval);
            // 62000 ms is just over one minute, after which the autosave copy holds the three
            // events.
            Host.RunFor(62000);
            Assert.Equal(3, Device.Read(Path.Combine(AndroidHelper.ExtDataDir, "autosave.ass")).Items.Count);
        }

        [Fact]
        public void ImportsLinesAfterTheLast()
        {
            Open();
            Phone.Menu(Resource.Id.menuImport);
            // The one imported line comes after the existing three, making four rows.
            Phone.Pick(Device.File("more.srt", "1\n00:00:09,000 --> 00:00:10,000\nImported\n"));
            Assert.Equal(4, Rows.ChildCount);
            Assert.Contains("0:00:09.00 | 0:00:10.00 | Imported", Phone.Screen);
        }

        [Fact]
        public void CopiesALinesText()
        {
            var editor = Open();
            Rows.PerformLongClick(0);
            Host.OpenPopup.Click(Resource.Id.miCopyText);
            // The clipboard gets the raw text, with \N included.
            Assert.Equal(@"Hello, world\Nsecond line", ((ClipboardManager)editor.GetSystemService(Android.App.Activity.ClipboardService)).PrimaryClip.Text);
        }

        [Fact]
        public void AddsAndRemovesAttachments()
        {
            Open();
            string font = Path.Combine(Host.DeviceDir, "font.ttf");
            // 300 bytes counting 0 to 255 and then on from 0 again. They are not a real font, yet
            // the list shows the file as one.
            File.WriteAllBytes(font, Enumerable.Range(0, 300).Select(i => (byte)i).ToArray());
            Phone.Menu(Resource.Id.menuAttachments);
            Assert.IsType<AttachmentsEditor>(Host.Top);
            Phone.Menu(Resource.Id.attachmentsEditorMenu_add);
            Phone.Pick(font);
            Assert.Contains("font.ttf (Font)", Phone.Screen);
            Phone.Menu(Resource.Id.attachmentsEditorMenu_saveAndExit);
            Phone.Menu(Resource.Id.menuSave);

            string path = Path.Combine(Host.DeviceDir, "a.ass");
            // Carriage returns are stripped so the check holds for either line ending.
            Assert.Contains("[Fonts]\nfilename: font.ttf", File.ReadAllText(path).Replace("\r", ""));
            // The bytes read back match the file's bytes, so the attachment survives save and read
            // unchanged.
            Assert.Equal(File.ReadAllBytes(font), Assert.Single(Device.Read(path).Attachments).Data);

            Phone.Menu(Resource.Id.menuAttachments);
            var list = Host.Top.FindViewById<ListView>(Resource.Id.attachmentsList);
            // Tapping the attachment and confirming removes it. Back then asks again, and the
            // second Press keeps the change for the save below.
            list.PerformItemClick(list.GetChildAt(0), 0, 0);
            Phone.Idle();
            Phone.Press();
            Host.Top.OnBackPressed();
            Phone.Press();
            Phone.Menu(Resource.Id.menuSave);
            Assert.Empty(Device.Read(path).Attachments);
        }

        [Fact]
        public void PerformanceAndDisplayItemsFollowTheState()
        {
            var editor = Open();
            var menu = Host.Menu();
            Assert.True(menu.FindItem(Resource.Id.enabledRendering).IsChecked);
            Phone.Menu(Resource.Id.enabledRendering);
            Phone.Menu(Resource.Id.scrollThroughList);
            Phone.Menu(Resource.Id.videoBoundsToggle);
            menu = Host.Menu();
            Assert.False(menu.FindItem(Resource.Id.enabledRendering).IsChecked);
            Assert.False(menu.FindItem(Resource.Id.scrollThroughList).IsChecked);
            Assert.Equal("Show Video Area", menu.FindItem(Resource.Id.videoBoundsToggle).TitleFormatted);
            // After the three toggles the video container is Gone.
            Assert.Equal(Android.Views.ViewStates.Gone, editor.FindViewById(Resource.Id.exoPlayerContainer).Visibility);

            Phone.Menu(Resource.Id.elementsLimit);
            Phone.Field<EditText>(Resource.Id.textPromptInput).Text = "abc";
            Phone.Press();
            // A non-number is refused with this dialog, and the prompt is then opened again for a
            // real value.
            Assert.Equal("Value is not a valid number", Phone.Dialog.Message);
            Phone.Press();
            Phone.Menu(Resource.Id.elementsLimit);
            Phone.Field<EditText>(Resource.Id.textPromptInput).Text = "3";
            Phone.Press();
            Phone.Menu(Resource.Id.autosaveInterval);
            // 0 turns autosave off, which the menu shows as Off.
            Phone.Field<EditText>(Resource.Id.textPromptInput).Text = "0";
            Phone.Press();
            menu = Host.Menu();
            Assert.Equal("Events per Frame: 3", menu.FindItem(Resource.Id.elementsLimit).TitleFormatted);
            Assert.Equal("Autosave: Off", menu.FindItem(Resource.Id.autosaveInterval).TitleFormatted);
            Assert.Equal(0, Settings.AutosaveInterval);
        }
    }
}
