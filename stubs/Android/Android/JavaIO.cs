// Stand-in for java.io.File, over the real file system.
using System.IO;
using System.Linq;

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path) { Path = path; }

        public string Path { get; }
        public string AbsolutePath => System.IO.Path.GetFullPath(Path);
        public string Name => System.IO.Path.GetFileName(Path.TrimEnd('/'));
        public bool IsFile => System.IO.File.Exists(Path);

        public bool Exists() => System.IO.File.Exists(Path) || Directory.Exists(Path);

        public File[] ListFiles() => Directory.Exists(Path) ? Directory.GetFileSystemEntries(Path).OrderBy(p => p).Select(p => new File(p)).ToArray() : null;

        /// <summary>
        /// ownerOnly is ignored here: read and execute bits change for all users and the write bit
        /// for the owner alone, where java.io.File picks by ownerOnly.
        /// </summary>
        public bool SetReadable(bool readable, bool ownerOnly) => SetMode(readable, UnixFileMode.UserRead | UnixFileMode.GroupRead | UnixFileMode.OtherRead);
        public bool SetWritable(bool writable, bool ownerOnly) => SetMode(writable, UnixFileMode.UserWrite);
        public bool SetExecutable(bool executable, bool ownerOnly) => SetMode(executable, UnixFileMode.UserExecute | UnixFileMode.GroupExecute | UnixFileMode.OtherExecute);

        private bool SetMode(bool on, UnixFileMode bits)
        {
            if (!Exists()) return false;
            var mode = System.IO.File.GetUnixFileMode(Path);
            System.IO.File.SetUnixFileMode(Path, on ? mode | bits : mode & ~bits);
            return true;
        }

        public override string ToString() => Path;
    }
}
