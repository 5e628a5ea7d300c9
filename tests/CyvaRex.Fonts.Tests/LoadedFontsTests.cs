/*
 * Checks that TrueType fonts copied into the app's external data folder before the phone starts
 * are picked up in three places: the loaded-fonts menu lists each with its style, the font manager
 * finds the bold family by name, and subtitle rendering with \fn draws with them. The two DejaVu
 * files are copied from the machine's system font folder, so the test needs them installed there.
 */
using System.IO;
using System.Linq;
using Android.Graphics;
using CyvaRex.Helpers;
using Xunit;

namespace CyvaRex.Tests
{
    public class LoadedFontsTests
    {
        [Fact]
        public void ListsTheFontsPutInTheAppFolderBeforeTheStart()
        {
            Device.Fresh();
            foreach (string name in new[] { "DejaVuSans.ttf", "DejaVuSans-Bold.ttf" })
                File.Copy(Path.Combine("/usr/share/fonts/truetype/dejavu", name), Path.Combine(AndroidHelper.ExtDataDir, name));
            Phone.Start();
            Phone.Press();
            Phone.Press();

            Phone.Menu(Resource.Id.menuLoadedFonts);
            Assert.Contains("DejaVu Sans (Normal)", Phone.Dialog.Message);
            Assert.Contains("DejaVu Sans Bold (Bold)", Phone.Dialog.Message);
            Assert.DoesNotContain("There are no fonts loaded", Phone.Dialog.Message);
            Assert.Equal(TypefaceStyle.Bold, FontManager.Instance.GetFontFamily("DejaVu Sans Bold").Single().Style);
            Assert.Empty(FontManager.Instance.GetFontFamily("Nothing"));

            // \fn draws with the loaded font: the bold face puts more ink down
            int Ink(string font)
            {
                var data = new CyvaRex.Subtitle.SubtitleData();
                data.Properties.PlayResX = 300;
                data.Properties.PlayResY = 100;
                // A top-left anchor at the origin with no border or shadow means only the glyph
                // pixels count as ink.
                data.Items.Add(new CyvaRex.Subtitle.SubtitleItem { StartTime = 0, EndTime = 1000, Text = @"{\an7\pos(0,0)\bord0\shad0\fs40\fn" + font + "}MMMMM" });
                var bitmap = new CyvaRex.Subtitle.Renderer.AssFrameRenderer(new[] { 0 }, data).Render(0, 500);
                // Walks the 300 by 100 bitmap row by row: index 301 maps to x 1, y 1. A pixel with
                // alpha above 128 counts as inked.
                return Enumerable.Range(0, 300 * 100).Count(i => new Color(bitmap.GetPixel(i % 300, i / 300)).A > 128);
            }
            Assert.True(Ink("DejaVu Sans Bold") > Ink("DejaVu Sans") * 1.15);
        }
    }
}
