// Stand-in for the Java library net.ixsalio.ttf behind the TTFNameReader binding, in C#: reads the offset table, the table directory and the 'name' table of a TrueType file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace JavaSide.net.ixsalio.ttf
{
    public class FontFileReader
    {
        private readonly byte[] file;
        private int current;

        public FontFileReader(string fileName) { file = File.ReadAllBytes(fileName); }

        public FontFileReader(Stream @in) { file = IOUtils.toByteArray(@in); }

        public static TTFFile readTTF(string path) => new TTFFile(new FontFileReader(path));

        public static TTFFile readTTF(Stream inputStream) => new TTFFile(new FontFileReader(inputStream));

        public void seekSet(long offset)
        {
            if (offset < 0 || offset > file.Length) throw new EndOfStreamException("Reached EOF, file size=" + file.Length);
            current = (int)offset;
        }

        public void skip(long add) => seekSet(current + add);

        public int getCurrentPos() => current;

        public int getFileSize() => file.Length;

        public byte[] getAllBytes() => (byte[])file.Clone();

        public sbyte readTTFByte()
        {
            if (current >= file.Length) throw new EndOfStreamException("Reached EOF, file size=" + file.Length);
            return (sbyte)file[current++];
        }

        public int readTTFUByte() => readTTFByte() & 0xFF;

        // Big-endian, as TrueType stores them
        public int readTTFUShort() => readTTFUByte() << 8 | readTTFUByte();

        public int readTTFLong() => readTTFUShort() << 16 | readTTFUShort();

        public long readTTFULong() => readTTFLong() & 0xFFFFFFFFL;

        public string readTTFString(int len) => readTTFString(len, 0);

        // encodingID 0: one byte a character (Mac Roman); otherwise UTF-16BE (Windows and Unicode records)
        public string readTTFString(int len, int encodingID)
        {
            if (current + len > file.Length) throw new EndOfStreamException("Reached EOF, file size=" + file.Length);
            string text = (encodingID == 0 ? MacRoman : Encoding.BigEndianUnicode).GetString(file, current, len);
            current += len;
            return text;
        }

        private static Encoding MacRoman
        {
            get
            {
                Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
                return Encoding.GetEncoding(10000);
            }
        }
    }

    public class TTFDirTabEntry
    {
        private byte[] tag = new byte[4];
        private long offset;
        private long length;

        public TTFDirTabEntry(long offset, long length)
        {
            this.offset = offset;
            this.length = length;
        }

        public byte[] getTag() => (byte[])tag.Clone();
        public string getTagString() => Encoding.ASCII.GetString(tag);
        public long getOffset() => offset;
        public long getLength() => length;

        // One entry of the table directory: tag, checksum, offset, length
        public string read(FontFileReader @in)
        {
            tag = Enumerable.Range(0, 4).Select(i => (byte)@in.readTTFUByte()).ToArray();
            @in.skip(4);
            offset = @in.readTTFULong();
            length = @in.readTTFULong();
            return getTagString();
        }
    }

    public sealed class TTFTableName
    {
        public static readonly TTFTableName TABLE_DIRECTORY = new TTFTableName("tableDirectory");
        public static readonly TTFTableName NAME = new TTFTableName("name");

        private readonly string name;

        private TTFTableName(string name) { this.name = name; }

        public string getName() => name;

        public static TTFTableName getValue(string tableName) =>
            tableName == TABLE_DIRECTORY.name ? TABLE_DIRECTORY : tableName == NAME.name ? NAME : new TTFTableName(tableName);
    }

    public class TTFFile
    {
        private readonly Dictionary<int, (int score, string text)> names = new Dictionary<int, (int, string)>();

        public TTFFile(FontFileReader @in)
        {
            long version = @in.readTTFULong();
            if (version != 0x00010000 && version != 0x74727565 && version != 0x4F54544F)
                throw new IOException("Not a TrueType font (version 0x" + version.ToString("x8") + ")");
            int numTables = @in.readTTFUShort();
            @in.skip(6);
            var directory = new Dictionary<string, TTFDirTabEntry>();
            for (int i = 0; i < numTables; i++)
            {
                var entry = new TTFDirTabEntry(0, 0);
                directory[entry.read(@in)] = entry;
            }
            if (!directory.TryGetValue(TTFTableName.NAME.getName(), out TTFDirTabEntry name))
                throw new IOException("The font has no 'name' table");
            ReadNames(@in, name.getOffset());
        }

        private void ReadNames(FontFileReader @in, long tableOffset)
        {
            @in.seekSet(tableOffset + 2);
            int count = @in.readTTFUShort();
            long strings = tableOffset + @in.readTTFUShort();
            for (int i = 0; i < count; i++)
            {
                @in.seekSet(tableOffset + 6 + i * 12);
                int platform = @in.readTTFUShort();
                int encoding = @in.readTTFUShort();
                int language = @in.readTTFUShort();
                int nameId = @in.readTTFUShort();
                int length = @in.readTTFUShort();
                int offset = @in.readTTFUShort();
                // English Windows first, then other Windows and Unicode records, then Mac Roman
                int score = platform == 3 ? (language == 0x409 ? 3 : 2) : platform == 0 ? 2 : platform == 1 && encoding == 0 ? 1 : 0;
                if (score == 0 || (names.TryGetValue(nameId, out var known) && known.score >= score)) continue;
                @in.seekSet(strings + offset);
                names[nameId] = (score, @in.readTTFString(length, platform == 1 ? 0 : 1));
            }
        }

        private string Name(int id) => names.TryGetValue(id, out var name) ? name.text : null;

        public string getFullName() => Name(4);
        public string getSubFamilyName() => Name(2);
        public string getPostScriptName() => Name(6);
        public string getNotice() => Name(0);

        public ICollection<string> getFamilyNames() => new HashSet<string>(new[] { Name(1), Name(16) }.Where(n => n != null));
    }

    public class IOUtils
    {
        public static int copy(Stream input, Stream output)
        {
            long count = copyLarge(input, output);
            return count > int.MaxValue ? -1 : (int)count;
        }

        public static long copyLarge(Stream input, Stream output) => copyLarge(input, output, new byte[4096]);

        public static long copyLarge(Stream input, Stream output, byte[] buffer)
        {
            long count = 0;
            int n;
            while ((n = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                output.Write(buffer, 0, n);
                count += n;
            }
            return count;
        }

        public static byte[] toByteArray(Stream input)
        {
            var output = new MemoryStream();
            copyLarge(input, output);
            return output.ToArray();
        }
    }
}
