// Stand-in for Android's resource system: the app's Resources folder (copied beside its assembly), ids resolved by name through its Resource class.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Runtime;

namespace StandIn
{
    internal static class AppResources
    {
        internal static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        private static Type resourceClass;

        private static Type ResourceClass => resourceClass ??= AppDomain.CurrentDomain.GetAssemblies()
            .Select(assembly => (assembly, attribute: assembly.GetCustomAttribute<ResourceDesignerAttribute>()))
            .Where(pair => pair.attribute != null)
            .Select(pair => pair.assembly.GetType(pair.attribute.FullName))
            .First();

        private static FieldInfo[] Fields(string kind) => ResourceClass.GetNestedType(kind)?.GetFields(BindingFlags.Public | BindingFlags.Static) ?? new FieldInfo[0];

        public static string Name(string kind, int id) => Fields(kind).FirstOrDefault(f => (int)f.GetValue(null) == id)?.Name;

        public static int Id(string kind, string name) => (int?)Fields(kind).FirstOrDefault(f => f.Name == name)?.GetValue(null) ?? 0;

        // "@+id/name" or "@id/name" to the app's id
        public static int IdOf(string reference) => reference == null ? 0 : Id("Id", reference.Substring(reference.IndexOf('/') + 1));

        public static XElement Xml(string folder, string kind, int id)
        {
            string name = Name(kind, id) ?? throw new Android.Content.Res.Resources.NotFoundException($"{kind} 0x{id:x}");
            // Only the default Resources/<folder> is read, never qualifier folders such as
            // layout-land, which Android picks by the device configuration.
            return XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Resources", folder, name + ".xml")).Root;
        }

        public static string Value(string element, int id)
        {
            string name = Name(element == "string" ? "String" : "Integer", id);
            // Likewise only "values" is searched, never a "values-xx" folder chosen by locale.
            foreach (string file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Resources", "values"), "*.xml"))
            {
                var found = XDocument.Load(file).Root.Elements(element).FirstOrDefault(e => (string)e.Attribute("name") == name);
                if (found != null) return found.Value;
            }
            throw new Android.Content.Res.Resources.NotFoundException($"{element} 0x{id:x}");
        }

        // "@string/name" or a plain text
        public static string Text(string value) => value != null && value.StartsWith("@string/") ? Value("string", Id("String", value.Substring(8))) : value;
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        public string GetString(int id) => StandIn.AppResources.Value("string", id);

        public int GetInteger(int id) => int.Parse(StandIn.AppResources.Value("integer", id));

        public class NotFoundException : Java.Lang.Throwable
        {
            public NotFoundException(string name) : base(name) { }
        }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName) { FullName = fullName; }

        public string FullName { get; }
        public bool IsApplication { get; set; }
    }
}
