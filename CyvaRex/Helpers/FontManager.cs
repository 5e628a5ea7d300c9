/*
 * A lazily created singleton that, on first access, loads every file ending in ".ttf" from the
 * external data directory. Each file's full font name is paired with a Typeface built from that
 * file. GetFontFamily returns every typeface whose full name equals the given name exactly, which
 * may be several or none. Files added later are not seen, because the scan runs only once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Net.Ixsalio.Ttf;

namespace CyvaRex.Helpers
{
    public class FontManager
    {
        public List<(string, Typeface)> FontMap { get; } = new List<(string, Typeface)>();
        
        private static FontManager instance = null;
        private static readonly object padlock = new object();

        private FontManager()
        {
            string path = AndroidHelper.ExtDataDir;
            Java.IO.File dataDir = new Java.IO.File(path);
            // A missing directory leaves FontMap empty.
            if (dataDir.Exists())
            {
                Java.IO.File[] files = dataDir.ListFiles();
                foreach (Java.IO.File file in files)
                {
                    if (file.IsFile)
                    {
                        // The suffix check is case-sensitive, so ".TTF" files are skipped.
                        if (file.Name.EndsWith(".ttf"))
                        {
                            TTFFile ttf = FontFileReader.ReadTTF(file.AbsolutePath);
                            Typeface typeface = Typeface.CreateFromFile(file);
                            FontMap.Add((ttf.FullName, typeface));
                        }
                    }
                }
            }
        }
        public static FontManager Instance
        {
            get
            {
                // ReSharper disable once InconsistentlySynchronizedField
                lock (padlock)
                {
                    // Holding the lock means that concurrent first calls still build only one
                    // instance.
                    if (instance == null)
                        instance = new FontManager();
                    return instance;
                }
            }
        }
        
        public List<Typeface> GetFontFamily(string name)
        {
            return (from tuple in FontMap where tuple.Item1 == name select tuple.Item2).ToList();
        }
    }
}
