/*
 * Builds a minimal TrueType file that holds only a 'name' table. It then checks that
 * FontFileReader gets the names alike from a path and from a stream, and that its low-level reads
 * agree with the built layout. It also checks that input which is not a font throws IOException,
 * and that the loaded-fonts dialog says when there are none.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Net.Ixsalio.Ttf;
using StandIn;
using Xunit;

namespace CyvaRex.Tests
{
    public class FontTests
    {
        // A TrueType file with an offset table, its directory and a 'name' table of these records
        public static byte[] Font(params (int platform, int language, int id, string text)[] records)
        {
            // GetEncoding(10000), the Mac Roman page, needs the code-pages provider on .NET Core.
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
            var strings = new List<byte>();
            var table = new List<byte>();
            // Writes 16 bits big-endian, as TrueType stores its numbers.
            void Short(List<byte> to, int value) => to.AddRange(new[] { (byte)(value >> 8), (byte)value });
            Short(table, 0);
            Short(table, records.Length);
            // Strings start after the 6-byte header and 12 bytes per record; with eight records
            // that is 6 + 96 = 102.
            Short(table, 6 + 12 * records.Length);
            foreach (var record in records)
            {
                byte[] text = (record.platform == 1 ? System.Text.Encoding.GetEncoding(10000) : System.Text.Encoding.BigEndianUnicode).GetBytes(record.text);
                // Each record holds the platform, the encoding (0 for Mac, 1 otherwise), the
                // language, the name id, the byte length and the offset into the strings.
                foreach (int value in new[] { record.platform, record.platform == 1 ? 0 : 1, record.language, record.id, text.Length, strings.Count })
                    Short(table, value);
                strings.AddRange(text);
            }
            table.AddRange(strings);
            var file = new List<byte> { 0, 1, 0, 0 };
            // One table; together with the four-byte version this makes the 12-byte offset table.
            foreach (int value in new[] { 1, 16, 0, 0 }) Short(file, value);
            file.AddRange(System.Text.Encoding.ASCII.GetBytes("name"));
            // The directory entry: a zero checksum, offset 28 (12 for the offset table plus this
            // 16-byte entry) and the table's length, each written as two shorts.
            foreach (int value in new[] { 0, 0, 0, 28, 0, table.Count }) Short(file, value);
            file.AddRange(table);
            return file.ToArray();
        }

        [Fact]
        public void ReadsTheNamesOfATrueTypeFileFromAPathOrAStream()
        {
            Device.Fresh();
            // Name ids: 4 is the full name, 1 and 16 the family, 2 the subfamily, 6 the PostScript
            // name and 0 the notice. The English Windows full name is expected over the Mac and
            // German ones.
            byte[] font = Font((1, 0, 4, "Mac Full"), (3, 0x409, 4, "Test Sans Bold"), (3, 0x407, 4, "Test Sans Fett"), (3, 0x409, 1, "Test Sans"),
                (3, 0x409, 16, "Test"), (1, 0, 2, "Bold"), (0, 0, 6, "TestSans-Bold"), (1, 0, 0, "© Nobody"));
            string path = Path.Combine(Host.DeviceDir, "test.ttf");
            File.WriteAllBytes(path, font);

            foreach (TTFFile ttf in new[] { FontFileReader.ReadTTF(path), FontFileReader.ReadTTF(new MemoryStream(font)) })
            {
                Assert.Equal("Test Sans Bold", ttf.FullName);
                // Family names come from ids 1 and 16, and are sorted because their order is not
                // fixed.
                Assert.Equal(new[] { "Test", "Test Sans" }, ttf.FamilyNames.OrderBy(n => n));
                Assert.Equal("Bold", ttf.SubFamilyName);
                Assert.Equal("TestSans-Bold", ttf.PostScriptName);
                Assert.Equal("© Nobody", ttf.Notice);
            }

            var reader = new FontFileReader(path);
            Assert.Equal(font.Length, reader.FileSize);
            Assert.Equal(0x00010000L, reader.ReadTTFULong());
            Assert.Equal(1, reader.ReadTTFUShort());
            reader.SeekSet(12);
            var entry = new TTFDirTabEntry(0, 0);
            Assert.Equal("name", entry.Read(reader));
            // Reading the entry leaves the position just past it, at 28.
            Assert.Equal((28L, font.Length - 28L, 28), (entry.Offset, entry.Length, reader.CurrentPos));
            Assert.Equal(font, IOUtils.ToByteArray(new MemoryStream(font)));
            Assert.Same(TTFTableName.TableDirectory.Name, TTFTableName.TableDirectory.Name);
        }

        [Fact]
        public void RefusesAFileThatIsNotATrueTypeFont()
        {
            Device.Fresh();
            string path = Device.File("notes.ttf", "these are not glyphs");
            Assert.Throws<Java.IO.IOException>(() => FontFileReader.ReadTTF(path));
            // These five bytes start with the font version but end before the offset table is
            // complete.
            Assert.Throws<Java.IO.IOException>(() => FontFileReader.ReadTTF(new MemoryStream(new byte[] { 0, 1, 0, 0, 0 })));
        }

        [Fact]
        public void SaysNoFontsAreLoadedWhenThereAreNone()
        {
            Phone.StartedBefore();
            Phone.Menu(Resource.Id.menuLoadedFonts);
            Assert.Equal("Loaded Fonts", Phone.Dialog.Title);
            Assert.Contains("There are no fonts loaded", Phone.Dialog.Message);
            Assert.Contains("put your .ttf files at \"" + CyvaRex.Helpers.AndroidHelper.ExtDataDir + "\"", Phone.Dialog.Message);
        }
    }
}
