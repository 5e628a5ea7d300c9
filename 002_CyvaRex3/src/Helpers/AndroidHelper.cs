using System;
using Android.App;

namespace CyvaRex.Helpers
{
    public static class AndroidHelper
    {
        public static string DataDir => Application.Context.FilesDir.AbsolutePath;

        public static string ExtDataDir => Application.Context.GetExternalFilesDir(null).AbsolutePath;

        public static void SetFilePermissions(string path, bool canRead, bool canWrite, bool canExecute)
        {
            var file = new Java.IO.File(path);
            file.SetReadable(canRead, false);
            file.SetWritable(canWrite, false);
            file.SetExecutable(canExecute, false);
        }
    }
}
