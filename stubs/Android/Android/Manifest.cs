// Stand-in for the package installer's view of the app: its AndroidManifest.xml, read beside the app's assembly.
using System;
using System.IO;
using System.Xml.Linq;

namespace StandIn
{
    internal static class Manifest
    {
        private static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        private static XElement root;

        private static XElement Root => root ??= XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Properties", "AndroidManifest.xml")).Root;

        public static string Package => (string)Root.Attribute("package");
        public static string VersionName => (string)Root.Attribute(AndroidNs + "versionName");
    }
}
