/*
 * Reads and writes subtitle files through SubtitleHelper.ParseSubtitle and
 * SubtitleData.WriteSubtitle, and checks which fields survive. ASS, SRT and VTT inputs are parsed
 * into the same item and style model, with times in milliseconds and line breaks as \N. A written
 * file is read back to check what survives each format. Other tests run ffmpeg, through
 * Device.Ffmpeg, to build Matroska videos for SubtitleExtractor, and round-trip UUEncoding on
 * every length from 0 to 129 bytes.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CyvaRex.FFMpeg;
using CyvaRex.Helpers;
using CyvaRex.Subtitle;
using Xunit;

namespace CyvaRex.Tests
{
    public class SubtitleFilesTests
    {
        [Fact]
        public async Task ReadsAnAssFile()
        {
            Device.Fresh();
            var data = await SubtitleHelper.ParseSubtitle(Device.File("a.ass", Device.Ass));

            Assert.Equal(SubtitleFormat.AdvancedSubStationAlpha, data.Format);
            var p = data.Properties;
            Assert.Equal(("Test file", 1, 640, 360, false, "TV.709"), (p.Title, p.WrapStyle, p.PlayResX, p.PlayResY, p.ScaledBorderAndShadow, p.YCbCrMatrix));
            Assert.Equal(("Ana", "Ben", "Cleo", "Dan", "Start", "Eve", "Fixes"), (p.Script, p.Translation, p.Editing, p.Timing, p.SynchPoint, p.UpdatedBy, p.UpdateDetails));

            var style = Assert.Single(data.Styles);
            Assert.Equal(("Main", "Arial", 48f), (style.Name, style.Fontname, style.Fontsize));
            // The colour's channels come back as separate A, R, G and B values; the written form
            // in the other tests puts them in ASS's alpha, blue, green, red order.
            Assert.Equal((0x80, 0, 0, 0xFF), (style.PrimaryColour.A, style.PrimaryColour.R, style.PrimaryColour.G, style.PrimaryColour.B));
            Assert.Equal((0, 0x30, 0x20, 0x10), (style.BackColour.A, style.BackColour.R, style.BackColour.G, style.BackColour.B));
            Assert.Equal((true, false, true, false), (style.Bold, style.Italic, style.Underline, style.Strikeout));
            Assert.Equal((100f, 90f, 1.5f, 10f, true, 2f, 1f, 8), (style.ScaleX, style.ScaleY, style.Spacing, style.Rotation, style.OpaqueBox, style.Outline, style.Shadow, style.Alignment));
            Assert.Equal((11f, 12f, 13f, 1), (style.MarginL, style.MarginR, style.MarginV, style.Encoding));

            Assert.Equal(3, data.Items.Count);
            var first = data.Items[0];
            Assert.Equal((EventType.Dialogue, 1, 1000, 2500, "Main", "Ana", "Fx"), (first.EventType, first.Layer, first.StartTime, first.EndTime, first.StyleName, first.Name, first.Effect));
            Assert.Equal((1f, 2f, 3f), (first.MarginL, first.MarginR, first.MarginV));
            Assert.Equal(@"Hello, world\Nsecond line", first.Text);
            Assert.Equal(EventType.Comment, data.Items[1].EventType);
            // The third event runs from 0:00:05.10 to 1:02:03.45, that is 5100 ms and 3600000 +
            // 120000 + 3000 + 450 = 3723450 ms.
            Assert.Equal((5100, 3723450), (data.Items[2].StartTime, data.Items[2].EndTime));
            Assert.NotNull(data.Items[2].Tags);

            // SSA v4: decimal colours, and no ScaleX or ScaleY column
            var v4 = Assert.Single((await SubtitleHelper.ParseSubtitle(Device.File("v4.ass", "[V4 Styles]\nFormat: Name, PrimaryColour, TertiaryColour\nStyle: Old,16777215,65535\n"))).Styles);
            Assert.Equal(("&H00FFFFFF", "&H0000FFFF", 100f, 100f), (v4.PrimaryColour.ToString(), v4.OutlineColour.ToString(), v4.ScaleX, v4.ScaleY));
        }

        [Fact]
        public async Task ReadsSrtVttAndRefusesOtherExtensions()
        {
            Device.Fresh();
            var srt = await SubtitleHelper.ParseSubtitle(Device.File("a.srt", "1\r\n00:00:01,500 --> 00:00:02,000\r\nOne\r\nTwo\r\n\r\n2\r\n01:00:00,000 --> 01:00:01,020\r\nThree\r\n"));
            Assert.Equal(SubtitleFormat.SubRipText, srt.Format);
            // Lines of one SRT cue are joined with \N, and 01:00:00,000 gives 3600000 ms.
            Assert.Equal(new[] { (1500, 2000, @"One\NTwo"), (3600000, 3601020, "Three") }, srt.Items.Select(i => (i.StartTime, i.EndTime, i.Text)));

            // The NOTE and STYLE blocks, the cue id "cue-1" and the setting align:start are not
            // read as items.
            var vtt = await SubtitleHelper.ParseSubtitle(Device.File("a.vtt", "WEBVTT\n\nNOTE a comment\nstill the note\n\nSTYLE\n::cue { color: red }\n\ncue-1\n00:01.000 --> 00:02.500 align:start\nOne\nTwo\n\n01:00:00.250 --> 01:00:01.000\nThree\n"));
            Assert.Equal(SubtitleFormat.WebVideoTextTracks, vtt.Format);
            // A VTT time may leave out the hour, so 00:01.000 is 1000 ms, and 01:00:00.250 is
            // 3600250 ms.
            Assert.Equal(new[] { (1000, 2500, @"One\NTwo"), (3600250, 3601000, "Three") }, vtt.Items.Select(i => (i.StartTime, i.EndTime, i.Text)));

            var error = await Assert.ThrowsAsync<Exception>(() => SubtitleHelper.ParseSubtitle(Device.File("a.txt", "text")));
            // Any extension other than the subtitle formats read here fails with this message.
            Assert.Equal("Invalid Subtitle Extension", error.Message);
        }

        [Theory]
        [InlineData(".ass")]
        [InlineData(".bin")]
        [InlineData(".srt")]
        [InlineData(".vtt")]
        public async Task WritesWhatReadsBack(string extension)
        {
            string dir = Device.Fresh();
            var data = await SubtitleHelper.ParseSubtitle(Device.File("a.ass", Device.Ass));
            // 60 bytes a line: encoded lines that begin with ';' and '[', and one that is "[...]"
            byte[] font = Enumerable.Range(0, 200).Select(i => (byte)i).ToArray();
            (font[0], font[60], font[120], font[179]) = (104, 232, 232, 60);
            // Two attachments, one of each type, are added so the ASS and .bin round trips can be
            // checked for file name, type and bytes.
            data.Attachments.Add(new SubtitleAttachment { Filename = "font.ttf", Type = AttachmentType.Font, Data = font });
            data.Attachments.Add(new SubtitleAttachment { Filename = "logo.png", Type = AttachmentType.Graphic, Data = new byte[] { 1, 2, 3, 4 } });
            // The space in the file name checks that the written path is handled whole.
            string path = Path.Combine(dir, "out put" + extension);

            await data.WriteSubtitle(path);
            var back = await SubtitleHelper.ParseSubtitle(path);

            // SRT and VTT keep only dialogue events, so for them the expected list leaves out
            // comments.
            var expected = extension == ".srt" || extension == ".vtt" ? data.Items.Where(i => i.EventType == EventType.Dialogue).ToList() : data.Items;
            Assert.Equal(expected.Select(i => (i.StartTime, i.EndTime)), back.Items.Select(i => (i.StartTime, i.EndTime)));
            // ffmpeg writes the style's bold and underline as VTT markup
            Assert.Equal(expected[0].Text, System.Text.RegularExpressions.Regex.Replace(back.Items[0].Text, "</?[bu]>", ""));
            if (extension == ".srt")
                Assert.DoesNotContain("a note", File.ReadAllText(path));
            if (extension == ".ass" || extension == ".bin")
            {
                // Only ASS and .bin keep event type, style, actor, effect, layer, styles, script
                // properties and attachments.
                Assert.Equal(expected.Select(i => (i.EventType, i.StyleName, i.Name, i.Effect, i.Layer)), back.Items.Select(i => (i.EventType, i.StyleName, i.Name, i.Effect, i.Layer)));
                Assert.Equal(data.Styles[0].PrimaryColour.ToString(), back.Styles[0].PrimaryColour.ToString());
                Assert.Equal((data.Styles[0].Bold, data.Styles[0].OpaqueBox, data.Styles[0].Alignment), (back.Styles[0].Bold, back.Styles[0].OpaqueBox, back.Styles[0].Alignment));
                Assert.Equal((data.Properties.Title, data.Properties.PlayResX, data.Properties.UpdatedBy), (back.Properties.Title, back.Properties.PlayResX, back.Properties.UpdatedBy));
                // Attachment bytes are compared as Base64 strings so each pair of byte arrays
                // compares by value.
                Assert.Equal(data.Attachments.Select(a => (a.Filename, a.Type, Convert.ToBase64String(a.Data))), back.Attachments.Select(a => (a.Filename, a.Type, Convert.ToBase64String(a.Data))));
            }
        }

        [Fact]
        public async Task ExtractsTheSubtitleTrackOfAVideo()
        {
            string dir = Device.Fresh();
            string ass = Device.File("track.ass", Device.Ass);
            string video = Path.Combine(dir, "with subs.mkv");
            // Builds a six-second Matroska video whose second stream is the ASS file as a subtitle
            // track.
            Device.Ffmpeg($"-f lavfi -i color=c=black:s=64x48:d=6 -i \"{ass}\" -map 0 -map 1 -c:v mpeg4 -c:s ass \"{video}\"");

            string extracted = await SubtitleExtractor.ConvertFileAsync(video);

            // The extracted subtitle file is written under the app's external cache directory.
            Assert.StartsWith(Android.App.Application.Context.ExternalCacheDir.AbsolutePath, extracted);
            var data = await SubtitleHelper.ParseSubtitle(extracted);
            Assert.Equal(@"Hello, world\Nsecond line", data.Items.First(i => i.EventType == EventType.Dialogue).Text);

            // a container that tells no duration ("Duration: N/A") still reports the progress
            string live = Path.Combine(dir, "live.mkv");
            Device.Ffmpeg($"-f lavfi -i color=c=black:s=64x48:d=6 -i \"{ass}\" -map 0 -map 1 -c:v mpeg4 -c:s ass -live 1 \"{live}\"");
            int progress = -1;
            Assert.NotNull(await SubtitleExtractor.ConvertFileAsync(live, onProgress: (current, total) => progress = current));
            // The progress callback is waited on for up to 5000 ms after extraction returns, so a
            // report that comes after the awaited task still counts.
            Assert.True(System.Threading.SpinWait.SpinUntil(() => progress > 0, 5000));

            string plain = Path.Combine(dir, "plain.mkv");
            Device.Ffmpeg($"-f lavfi -i color=c=black:s=64x48:d=1 -c:v mpeg4 \"{plain}\"");
            // A video with no subtitle stream gives null rather than a file path.
            Assert.Null(await SubtitleExtractor.ConvertFileAsync(plain));
        }

        [Fact]
        public void UUEncodingRoundTripsEveryLength()
        {
            // Lengths 0 to 129 cover every remainder modulo 3 and up to three output lines.
            for (int length = 0; length < 130; length++)
            {
                byte[] data = Enumerable.Range(0, length).Select(i => (byte)(i * 37 + 11)).ToArray();
                string text = CyvaRex.Encoding.UUEncoding.Encode(data);
                Assert.All(text.Split('\n'), line => Assert.True(line.Length <= 80));
                // Every character is a 6-bit value plus 33, so all fall between 33 and 96 once the
                // newlines are removed.
                Assert.All(text.Replace("\n", ""), c => Assert.InRange(c, (char)33, (char)96));
                Assert.Equal(data, CyvaRex.Encoding.UUEncoding.Decode(text));
            }
            // Worked example: the bytes 0, 0, 1 form the 6-bit groups 0, 0, 0 and 1, which become
            // "!", "!", "!" and the double quote, with no length character.
            Assert.Equal("!!!\"", CyvaRex.Encoding.UUEncoding.Encode(new byte[] { 0, 0, 1 }));
        }
    }
}
