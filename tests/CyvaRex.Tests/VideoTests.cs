/*
 * Checks video playback in the editor and the drawing of ASS lines over it. A test video made by
 * ffmpeg, 320x240 at 25 frames per second and 20 seconds long, is opened from the editor's menu
 * next to a two-line SRT file that runs 0–10 s and 15–16 s. Several tests then drive the player
 * and read back the rendered subtitle bitmap and the list's scroll position. Other tests call
 * VideoFrameExtractor and AssFrameRenderer directly on a small SubtitleData with a 200x100 play
 * resolution, to check position, colour, fade and move at given times in milliseconds.
 */
using System;
using System.IO;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Widget;
using Com.Google.Android.Exoplayer2;
using Com.Google.Android.Exoplayer2.UI;
using CyvaRex.Helpers;
using CyvaRex.Subtitle;
using CyvaRex.Subtitle.Renderer;
using StandIn;
using Xunit;

namespace CyvaRex.Tests
{
    public class VideoTests
    {
        /// <summary>
        /// ASS colours are blue, green, red, so &amp;H0000FF&amp; is pure red. With outline and
        /// shadow off, only the glyphs' own colour lands in the bitmap.
        /// </summary>
        private const string Line = @"{\an5\pos(160,100)\c&H0000FF&\bord0\shad0\fs40}███";

        private static string Video(string colour = "blue")
        {
            string path = Path.Combine(Host.DeviceDir, colour + ".mkv");
            Device.Ffmpeg($"-f lavfi -i color=c={colour}:s=320x240:r=25:d=20 -c:v mpeg4 \"{path}\"");
            return path;
        }

        private static EditorList OpenWithVideo()
        {
            Phone.StartedBefore();
            string video = Video();
            // The first event holds the red block line and the second is plain text.
            var editor = Assert.IsType<EditorList>(Phone.Start(Device.File("v.srt", $"1\n00:00:00,000 --> 00:00:10,000\n{Line}\n\n2\n00:00:15,000 --> 00:00:16,000\nLater\n")));
            Phone.Menu(Resource.Id.menuOpenVideo);
            Phone.Pick(video);
            // The player must be ready right after the pick, before play is set.
            Assert.Equal(Com.Google.Android.Exoplayer2.Player.StateReady, Player(editor).PlaybackState);
            // The user's tap on play
            Player(editor).PlayWhenReady = true;
            return editor;
        }

        private static SimpleExoPlayer Player(EditorList editor) => (SimpleExoPlayer)editor.FindViewById<PlayerView>(Resource.Id.exoPlayerViewStream).Player;

        [Fact]
        public void OpensAVideoAndDrawsTheCurrentLineOnIt()
        {
            var editor = OpenWithVideo();
            var player = Player(editor);
            Assert.True(editor.FindViewById<ImageButton>(Resource.Id.forwardOneFrame).Enabled);
            Assert.Equal(1f, editor.FindViewById<ImageButton>(Resource.Id.backOneFrame).Alpha);

            Host.RunFor(1000);
            // At one second the list is scrolled to row 0, the event that is on screen.
            Assert.Equal(0, editor.FindViewById<ListView>(Resource.Id.listView1).ScrolledTo);
            Assert.NotEqual("0:00:00.00", editor.FindViewById<TextView>(Resource.Id.exoPlaybackPosition).Text);
            var bitmap = Assert.IsType<BitmapDrawable>(editor.FindViewById<ImageView>(Resource.Id.exoSubtitleRenderer).Drawable).Bitmap;
            // The subtitle bitmap has the video's size, 320x240, and is transparent where no text
            // is drawn.
            Assert.Equal((320, 240), (bitmap.Width, bitmap.Height));
            Assert.Equal(new Color(255, 0, 0), new Color(bitmap.GetPixel(160, 115)));
            Assert.Equal(0, new Color(bitmap.GetPixel(20, 20)).A);

            player.SeekTo(12000);
            Host.RunFor(500);
            // At 12 s no event is on screen, so the overlay is a ColorDrawable rather than a
            // bitmap.
            Assert.IsType<ColorDrawable>(editor.FindViewById<ImageView>(Resource.Id.exoSubtitleRenderer).Drawable);

            // Turning rendering off leaves the plain ColorDrawable even at 1 s, inside the first
            // event.
            Phone.Menu(Resource.Id.enabledRendering);
            player.SeekTo(1000);
            Host.RunFor(500);
            Assert.IsType<ColorDrawable>(editor.FindViewById<ImageView>(Resource.Id.exoSubtitleRenderer).Drawable);
        }

        [Fact]
        public void RefusesOtherVideoFormats()
        {
            Phone.StartedBefore();
            Phone.Start(Device.File("v.srt", "1\n00:00:00,000 --> 00:00:10,000\nx\n"));
            Phone.Menu(Resource.Id.menuOpenVideo);
            Phone.Pick(Device.File("clip.mov", "not a video"));
            // A file that is not in one of the accepted video formats is refused with a message
            // instead of being played.
            Assert.Equal("Unsupported video format", Phone.Dialog.Message);
        }

        [Fact]
        public void StepsFramesAndScrubs()
        {
            var editor = OpenWithVideo();
            var player = Player(editor);
            player.PlayWhenReady = false;
            player.SeekTo(1000);
            editor.FindViewById<ImageButton>(Resource.Id.forwardOneFrame).PerformClick();
            // At 25 frames per second one frame is 40 ms, so 1000 goes to 1040, and two steps back
            // go to 960.
            Assert.Equal(1040, player.CurrentPosition);
            editor.FindViewById<ImageButton>(Resource.Id.backOneFrame).PerformClick();
            editor.FindViewById<ImageButton>(Resource.Id.backOneFrame).PerformClick();
            Assert.Equal(960, player.CurrentPosition);

            Host.RunFor(100);
            editor.FindViewById<DefaultTimeBar>(Resource.Id.exo_progress).Scrub(5000, 15500);
            Phone.Idle();
            Assert.Equal(15500, player.CurrentPosition);
            // Scrubbing to 15.5 s scrolls the list to row 1, the event running from 15 to 16 s.
            Assert.Equal(1, editor.FindViewById<ListView>(Resource.Id.listView1).ScrolledTo);
        }

        [Fact]
        public void PausesAndResumesThePlayer()
        {
            var editor = OpenWithVideo();
            var player = Player(editor);
            player.SeekTo(3000);
            Phone.Menu(Resource.Id.menuStyles);
            // Opening the styles screen puts the player back in the idle state.
            Assert.Equal(Com.Google.Android.Exoplayer2.Player.StateIdle, player.PlaybackState);
            Host.Top.OnBackPressed();
            Phone.Press(Android.Content.DialogButtonType.Negative);

            var resumed = Player(editor);
            Assert.NotSame(player, resumed);
            Assert.True(resumed.IsPlaying);
            // Coming back creates a new player that plays on from about where the old one left
            // off, 3 s plus the time that has passed since.
            Assert.InRange(resumed.CurrentPosition, 3000, 6000);
        }

        [Fact]
        public void ExtractsAFrameAtATime()
        {
            Device.Fresh();
            var extractor = new VideoFrameExtractor(Android.App.Application.Context, Android.Net.Uri.Parse(Video("red")));
            var frame = extractor.RenderAt(2000000, 64, 48);
            Assert.Equal((64, 48), (frame.Width, frame.Height));
            var pixel = new Color(frame.GetPixel(32, 24));
            // mpeg4 is lossy, so the centre pixel is only checked to be mostly red.
            Assert.True(pixel.R > 200 && pixel.G < 40 && pixel.B < 40, pixel.ToString());
        }

        private static SubtitleData Data(string text)
        {
            var data = new SubtitleData();
            data.Properties.PlayResX = 200;
            data.Properties.PlayResY = 100;
            // A single item from 0 to 4000 ms, so the fade and move times below are measured
            // against this span.
            data.Items.Add(new SubtitleItem { StartTime = 0, EndTime = 4000, Text = text });
            return data;
        }

        /// <summary>
        /// Renders the given text at a time in milliseconds on a frame of the 200x100 play
        /// resolution.
        /// </summary>
        private static Bitmap Draw(string text, int time) => new AssFrameRenderer(new[] { 0 }, Data(text)).Render(0, time);

        [Fact]
        public void DrawsPositionColourFadeAndMove()
        {
            var bitmap = Draw(@"{\an5\pos(100,20)\c&H00FF00&\bord0\shad0\fs30}██", 500);
            Assert.Equal(new Color(0, 255, 0), new Color(bitmap.GetPixel(100, 35)));
            Assert.Equal(0, new Color(bitmap.GetPixel(100, 90)).A);
            Assert.Equal(0, new Color(bitmap.GetPixel(10, 35)).A);

            int Alpha(int time) => new Color(Draw(@"{\an5\pos(100,20)\fad(1000,1000)\bord0\shad0\fs30}█", time).GetPixel(100, 35)).A;
            // With \fad(1000,1000) the line is at about half alpha at 500 ms, about 127. The
            // fade-out starts at 3000 ms, so at 3750 a quarter is left, about 64.
            Assert.InRange(Alpha(500), 110, 145);
            Assert.Equal(255, Alpha(2000));
            Assert.InRange(Alpha(3750), 50, 80);
            // no fade-in: shown whole from the line's first frame, the one a tap on the line seeks to
            Assert.Equal(255, new Color(Draw(@"{\an5\pos(100,20)\fad(0,1000)\bord0\shad0\fs30}█", 0).GetPixel(100, 35)).A);

            // With no times given the move spans the whole line, so at 2000 ms the text is halfway
            // from 20 to 180, at x = 100.
            var moved = Draw(@"{\an5\move(20,20,180,20)\bord0\shad0\fs30}█", 2000);
            Assert.Equal(255, new Color(moved.GetPixel(100, 35)).A);
            Assert.Equal(0, new Color(moved.GetPixel(25, 35)).A);
            // past the move's end time the text stays at the end position
            var ended = Draw(@"{\an5\move(20,20,180,20,0,1000)\bord0\shad0\fs30}█", 2000);
            Assert.Equal(255, new Color(ended.GetPixel(180, 35)).A);
        }

        [Fact]
        public void DrawsOnAFrameAsLargeAsTheNewPlayResolution()
        {
            // the frames are made, then a larger video is opened
            var data = Data("█");
            var renderer = new AssFrameRenderer(new[] { 0 }, data);
            // The frames are made at 200x100, and changing PlayResX and PlayResY afterwards must
            // give a frame of the new size.
            for (int i = 0; i < 3; i++) renderer.Render(0, 0);
            (data.Properties.PlayResX, data.Properties.PlayResY) = (400, 300);
            var frame = renderer.Render(0, 0);
            Assert.Equal((400, 300), (frame.Width, frame.Height));
        }

        [Fact]
        public void ProgressUpdatesReachTheListener()
        {
            var editor = OpenWithVideo();
            long reported = -1;
            var controls = new PlayerControlView(editor) { Player = Player(editor) };
            // The listener is given to a separate control view attached to the editor's player.
            controls.SetProgressUpdateListener(new ExoPlayerProgressUpdateListener((position, buffered) => reported = position));
            Host.RunFor(600);
            // The reported position must fall inside the 20-second video and be past its start.
            Assert.InRange(reported, 1, 20000);
        }
    }
}
