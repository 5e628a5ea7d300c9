// Stand-in for android.content.Context and android.app.Application: the app's folders in the device folder, its package and its resources.
using System;
using System.IO;
using StandIn;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public virtual string PackageName => Host.PackageName;
        public virtual Context ApplicationContext => Android.App.Application.Context;
        public PM.PackageManager PackageManager { get; } = new PM.PackageManager();
        public Res.AssetManager Assets { get; } = new Res.AssetManager();
        public Res.Resources Resources { get; } = new Res.Resources();

        private static Java.IO.File Folder(params string[] parts)
        {
            string path = Path.Combine(Host.DeviceDir, Path.Combine(parts));
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }

        internal static string ExternalRoot => Path.Combine(Host.DeviceDir, "storage", "emulated", "0");

        public Java.IO.File FilesDir => Folder("data", "data", PackageName, "files");
        public Java.IO.File ExternalCacheDir => Folder(ExternalRoot, "Android", "data", PackageName, "cache");

        public Java.IO.File GetExternalFilesDir(string type) => Folder(ExternalRoot, "Android", "data", PackageName, "files", type ?? "");

        /// <summary>
        /// Always one folder here, where Android gives one entry per shared or external storage
        /// volume.
        /// </summary>
        public Java.IO.File[] GetExternalFilesDirs(string type) => new[] { GetExternalFilesDir(type) };

        public string GetString(int resId) => Resources.GetString(resId);
    }

    public class ContextWrapper : Context
    {
    }
}

namespace Android.App
{
    public class Application : Android.Content.ContextWrapper
    {
        private static Android.Content.Context context;

        public static Android.Content.Context Context
        {
            get
            {
                Host.EnsureDevice();
                return context;
            }
            internal set => context = value;
        }
    }
}

namespace Android.Content.PM
{
    public class PackageManager : Java.Lang.Object
    {
        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            // Only the app's own package is known here; Android would also find any other
            // installed package.
            if (packageName != Host.PackageName) throw new NameNotFoundException(packageName);
            return new PackageInfo { PackageName = packageName, VersionName = StandIn.Manifest.VersionName };
        }

        public class NameNotFoundException : Java.Lang.Throwable
        {
            public NameNotFoundException(string name) : base(name) { }
        }
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }
        public string VersionName { get; set; }
    }
}

namespace Android.Content.Res
{
    public class AssetManager : Java.Lang.Object
    {
        // The app's assets; ffmpeg_<abi> is the ffmpeg that this machine has installed
        public Stream Open(string fileName)
        {
            if (fileName.StartsWith("ffmpeg_"))
            {
                foreach (string dir in (Environment.GetEnvironmentVariable("PATH") ?? "").Split(':'))
                {
                    string path = Path.Combine(dir, "ffmpeg");
                    if (File.Exists(path)) return File.OpenRead(path);
                }
            }
            return File.OpenRead(Path.Combine(AppContext.BaseDirectory, "Assets", fileName));
        }
    }
}
