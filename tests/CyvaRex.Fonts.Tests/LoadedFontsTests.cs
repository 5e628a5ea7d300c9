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
        }
    }
}
