/*
 * Checks the style editor screen, which opens from the editor's styles menu item on a file written
 * to the device dir. The Prompt helper taps a button, types into the text prompt and confirms it.
 * Later prompts then act on the style left current by earlier menu actions. Changes reach the file
 * only through the editor's save: the styles screen must first be left, by save-and-exit or by
 * Back with a positive answer, and then menuSave writes the file. Values are typed under a German
 * locale to show that the input boxes read a decimal point whatever the phone's locale, while
 * labels format numbers with the locale's comma.
 */
using System.IO;
using System.Linq;
using Android.Graphics;
using Android.Widget;
using MonoDroid.ColorPickers;
using StandIn;
using Xunit;

namespace CyvaRex.Tests
{
    public class StylesEditorTests
    {
        private static StylesEditor OpenStyles(string name = "a.ass", string content = Device.Ass)
        {
            // StartedBefore gets past the first-start boxes, so the next Start goes straight to
            // the editor with no dialog in the way.
            Phone.StartedBefore();
            Phone.Start(Device.File(name, content));
            Phone.Menu(Resource.Id.menuStyles);
            return Assert.IsType<StylesEditor>(Host.Top);
        }

        private static string Label(int id) => Host.Top.FindViewById<TextView>(id).Text;

        private static void Prompt(int buttonId, string value)
        {
            Host.Top.FindViewById<Button>(buttonId).PerformClick();
            Phone.Field<EditText>(Resource.Id.textPromptInput).Text = value;
            Phone.Press();
        }

        [Fact]
        public void OpensWithTheFilesStylesOrACopyOfTheDefault()
        {
            OpenStyles();
            Assert.Equal("Name: Main", Label(Resource.Id.stylesEditorStyleTextLabelName));
            Assert.Equal("Fontsize: 48px", Label(Resource.Id.stylesEditorStyleTextLabelFontsize));
            Assert.True(Host.Top.FindViewById<CheckBox>(Resource.Id.stylesEditorBoldCheckbox).Checked);
            // The spinner position is the alignment minus one: the file's alignment 8 shows as
            // position 7, and position 0 is written back as alignment 1.
            Assert.Equal(7, Host.Top.FindViewById<Spinner>(Resource.Id.stylesEditorTextAlignmentSpinner).SelectedItemPosition);

            // An SRT file has no styles of its own, so the editor shows a copy of the default
            // style named Default.
            OpenStyles("b.srt", "1\n00:00:01,000 --> 00:00:02,000\nHi\n");
            Assert.Equal("Name: Default", Label(Resource.Id.stylesEditorStyleTextLabelName));
        }

        [Fact]
        public void ChangesAStyle()
        {
            var styles = OpenStyles();
            // A phone set to German: the values are entered as the dialogs show them, with a decimal point
            Device.InLocale("de-DE", () =>
            {
                Prompt(Resource.Id.stylesEditorSetNameButton, "Title");
                Prompt(Resource.Id.stylesEditorFontButton, "DejaVu Sans");
                Prompt(Resource.Id.stylesEditorFontSizeButton, "52.5");
                Prompt(Resource.Id.stylesEditorSpacingButton, "2.5");
                Prompt(Resource.Id.stylesEditorFontRotationButton, "15.5");
                Prompt(Resource.Id.stylesEditorOutlineWidthButton, "4.5");
                Prompt(Resource.Id.stylesEditorShadowDistanceButton, "5.5");
                // Each label id is looked up by name as "stylesEditorStyleTextLabel" plus the
                // suffix, so the suffixes must match the Resource.Id field names exactly.
                Assert.Equal(new[] { "Name: Title", "Font: DejaVu Sans", "Fontsize: 52,5px", "Spacing: 2,5px", "Rotation: 15,5°", "Outline Width: 4,5px", "Shadow Distance: 5,5px" },
                    new[] { "Name", "Fontname", "Fontsize", "Spacing", "Rotation", "OutlineWidth", "ShadowDistance" }.Select(l => Label((int)typeof(Resource.Id).GetField("stylesEditorStyleTextLabel" + l).GetValue(null))));

                Host.Top.FindViewById<Button>(Resource.Id.stylesEditorPickPrimaryColorButton).PerformClick();
                // The colour is picked with alpha 200. ASS writes alpha inverted, then blue, green
                // and red, so 255 − 200 = 0x37, 30 = 0x1E, 20 = 0x14 and 10 = 0x0A give &H371E140A
                // in the saved line.
                Assert.IsType<ColorPickerDialog>(Host.OpenDialog).Pick(new Color(10, 20, 30, 200));
                Phone.Idle();
                Assert.Equal(new Color(10, 20, 30, 200), Host.Top.FindViewById<ColorPickerPanelView>(Resource.Id.stylesEditorPrimaryColor).Color);
                Host.Top.FindViewById<CheckBox>(Resource.Id.stylesEditorItalicCheckbox).PerformClick();
                // Bold was on in the file, so this click clears it and the saved line has 0 for
                // bold and -1 for italic.
                Host.Top.FindViewById<CheckBox>(Resource.Id.stylesEditorBoldCheckbox).PerformClick();
                Host.Top.FindViewById<Spinner>(Resource.Id.stylesEditorTextAlignmentSpinner).SetSelection(0);
                Host.Top.FindViewById<Spinner>(Resource.Id.stylesEditorTextEncodingSpinner).SetSelection(4);
                Phone.Idle();

                // The rejected size and the blank name leave the style as it was, so the saved
                // line still has 52.5 and the name Title.
                Prompt(Resource.Id.stylesEditorFontSizeButton, "big");
                Assert.Equal("Value is not a valid float", Phone.Dialog.Message);
                Phone.Press();
                Prompt(Resource.Id.stylesEditorSetNameButton, "");
                Assert.Equal("Style name cannot be blank", Phone.Dialog.Message);
                Phone.Press();
                Phone.Menu(Resource.Id.stylesEditorMenu_saveAndExit);

                Phone.Menu(Resource.Id.menuSave);
            });
            string text = File.ReadAllText(Path.Combine(Host.DeviceDir, "a.ass"));
            // The file is written with a decimal point even though the values were typed under the
            // German locale. The opaque box shows as 3, the alignment spinner's position 0 as 1,
            // and encoding spinner entry 4 as 128.
            Assert.Contains("Style: Title,DejaVu Sans,52.5,&H371E140A,&H000000FF,&H00000000,&H00102030,0,-1,-1,0,100,90,2.5,15.5,3,4.5,5.5,1,11,12,13,128", text);
        }

        [Fact]
        public void AddsDeletesAndImportsStylesFromTheMenu()
        {
            OpenStyles();
            Phone.Menu(Resource.Id.stylesEditorMenu_deleteCurrent);
            Assert.Equal("Cannot delete the last style in the list", Phone.Dialog.Message);
            Phone.Press();

            // The first add makes "New Style" and the second "New Style (1)", since a new name
            // takes a numeric suffix when it is already in use.
            Phone.Menu(Resource.Id.stylesEditorMenu_addNew);
            Phone.Menu(Resource.Id.stylesEditorMenu_addNew);
            Assert.Equal("Name: New Style (1)", Label(Resource.Id.stylesEditorStyleTextLabelName));
            // Renaming the current style to a name another style has is refused with a message
            // box.
            Prompt(Resource.Id.stylesEditorSetNameButton, "New Style");
            Assert.StartsWith("There already is a style named", Phone.Dialog.Message);
            Phone.Press();

            Phone.Menu(Resource.Id.stylesEditorMenu_deleteCurrent);
            // Confirming the delete removes "New Style (1)" and leaves "New Style" as the current
            // style, which the margin and scaling dialogs then change.
            Phone.Press();
            Assert.Equal("Name: New Style", Label(Resource.Id.stylesEditorStyleTextLabelName));
            Device.InLocale("de-DE", () =>
            {
                Phone.Menu(Resource.Id.stylesEditorMenu_margin);
                Phone.Field<EditText>(Resource.Id.textPrompt_1).Text = "1.5";
                Phone.Field<EditText>(Resource.Id.textPrompt_2).Text = "2";
                Phone.Field<EditText>(Resource.Id.textPrompt_3).Text = "3";
                Phone.Press();
                Phone.Menu(Resource.Id.stylesEditorMenu_scaling);
                // The scaling dialog fills ScaleX and ScaleY, read back as 120.5 and 80 on
                // data.Styles[1].
                Phone.Field<EditText>(Resource.Id.promptValuePair_1).Text = "120.5";
                Phone.Field<EditText>(Resource.Id.promptValuePair_2).Text = "80";
                Phone.Press();
            });

            Phone.Menu(Resource.Id.stylesEditorMenu_importStyles);
            // Importing from the same file brings in a second Main, which is renamed "Main (1)"
            // and appended last.
            Phone.Pick(Path.Combine(Host.DeviceDir, "a.ass"));
            Assert.Equal("Name: Main (1)", Label(Resource.Id.stylesEditorStyleTextLabelName));
            Host.Top.OnBackPressed();
            // Back followed by the positive answer keeps the changes and returns to the editor,
            // which menuSave then writes.
            Phone.Press();

            Phone.Menu(Resource.Id.menuSave);
            var data = Device.Read(Path.Combine(Host.DeviceDir, "a.ass"));
            Assert.Equal(new[] { "Main", "New Style", "Main (1)" }, data.Styles.Select(s => s.Name));
            Assert.Equal((1.5f, 2f, 3f, 120.5f, 80f), (data.Styles[1].MarginL, data.Styles[1].MarginR, data.Styles[1].MarginV, data.Styles[1].ScaleX, data.Styles[1].ScaleY));
        }

        [Fact]
        public void ExitWithoutSavingKeepsTheStyles()
        {
            OpenStyles();
            Prompt(Resource.Id.stylesEditorSetNameButton, "Changed");
            Host.Top.OnBackPressed();
            // The negative answer to the Back prompt drops the rename, so the file keeps its
            // single style named Main.
            Phone.Press(Android.Content.DialogButtonType.Negative);
            Assert.IsType<EditorList>(Host.Top);
            Phone.Menu(Resource.Id.menuSave);
            Assert.Equal("Main", Device.Read(Path.Combine(Host.DeviceDir, "a.ass")).Styles.Single().Name);
        }
    }
}
