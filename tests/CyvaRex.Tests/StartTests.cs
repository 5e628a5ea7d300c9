/*
 * Drives the app through the Phone helpers to check a first start and how a file handed in from
 * outside opens in the editor. Each test begins with Device.Fresh, so the permission box and then
 * the welcome box of a first start appear again, and each Press closes the box on top and waits
 * until the app is idle.
 */
using System.IO;
using System.Linq;
using Android.Gms.Ads;
using Android.Graphics;
using Android.Widget;
using StandIn;
using Xunit;

namespace CyvaRex.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartsWithAdsAsksPermissionsAndWelcomesOnce()
        {
            Device.Fresh();
            var main = Assert.IsType<MainActivity>(Phone.Start());

            // An unlicensed start is expected to show a loaded banner ad.
            Assert.False(main.IsLicensed);
            Assert.True(main.FindViewById<AdView>(Resource.Id.adView).IsLoaded);
            Assert.Contains("There are no recently opened subtitle files", Phone.Screen);
            Assert.Equal("Requesting Permissions", Phone.Dialog.Title);
            Phone.Press();
            Assert.Equal("Welcome!", Phone.Dialog.Title);
            Assert.Contains("$1.49", Phone.Dialog.Message);
            Phone.Press();
            Assert.Null(Host.OpenDialog);

            // A second start on the same device shows no box, so the permission and welcome boxes
            // appear only on the first start.
            Phone.Start();
            Assert.Null(Host.OpenDialog);
        }

        [Fact]
        public void OpensAFileFromOutsideInTheEditor()
        {
            Device.Fresh();
            string file = Device.File("from outside.ass", Device.Ass);
            Phone.Start(file);
            Phone.Press();

            var editor = Assert.IsType<EditorList>(Host.Top);
            Assert.Equal("from outside.ass", editor.Title);
            var rows = editor.FindViewById<ListView>(Resource.Id.listView1);
            // One row for each of the three events in Device.Ass, including the comment event at
            // index 1.
            Assert.Equal(3, rows.ChildCount);
            Assert.Contains(@"0:00:01.00 | 0:00:02.50 | Hello, world\Nsecond line | Main | Ana | Fx", Phone.Screen);
            // Events with no style, actor or effect show these placeholders in their row.
            Assert.Contains("(No Style) | (No Actor) | (No Effect)", Phone.Screen);
            var comment = rows.GetChildAt(1).FindViewById<TextView>(Resource.Id.textview_content);
            // Only comment events are drawn in orange, so row 0, a dialogue event, is checked to
            // use another colour.
            Assert.Equal(Color.Orange, comment.CurrentTextColor);
            Assert.NotEqual(Color.Orange, rows.GetChildAt(0).FindViewById<TextView>(Resource.Id.textview_content).CurrentTextColor);
        }

        [Fact]
        public void AFileThatCannotBeReadClosesTheEditor()
        {
            Device.Fresh();
            Phone.Start(Device.File("broken.srt", "not\nan srt"));
            Phone.Press();
            Phone.Start(Path.Combine(Host.DeviceDir, "missing.ass"));

            Assert.IsType<EditorList>(Host.Top);
            // The file that cannot be read leaves the editor on top with an error box, and closing
            // that box finishes the editor and brings MainActivity back.
            Assert.Equal("Error", Phone.Dialog.Title);
            Phone.Press();
            Assert.IsType<MainActivity>(Host.Top);
        }
    }
}
