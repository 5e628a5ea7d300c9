// Stand-in for Compass.FilePicker: the picker lists the folder it opens in, and returns in "selected_dir" the path the user (the driver) chooses.
using System.IO;
using System.Linq;
using System.Text.Json;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;

namespace Compass.FilePicker
{
    public enum FilePickerMode
    {
        File = 1,
        Directory = 2,
        Save = 3
    }

    public class FilePickerActivity : AndroidX.AppCompat.App.AppCompatActivity
    {
        public string InitialDirectory => Intent.GetStringExtra("initial_directory");
        public FilePickerMode Mode => (FilePickerMode)Intent.GetIntExtra("mode", (int)FilePickerMode.File);
        public string[] Filter => Intent.GetStringExtra("filter") is string filter ? JsonSerializer.Deserialize<string[]>(filter) : null;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Title = Mode == FilePickerMode.Directory ? "Choose a folder" : Mode == FilePickerMode.Save ? "Save as" : "Choose a file";
            var entries = Directory.Exists(InitialDirectory)
                ? Directory.GetFileSystemEntries(InitialDirectory).Where(p => Directory.Exists(p) || Filter == null || Filter.Contains(Path.GetExtension(p))).OrderBy(p => p).Select(Path.GetFileName).ToArray()
                : new string[0];
            var list = new ListView(this) { Adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleListItem1, entries) };
            var content = new LinearLayout(this);
            content.AddView(new TextView(this) { Text = InitialDirectory });
            content.AddView(list);
            SetContentView(content);
        }

        // The user's choice
        public void Choose(string path)
        {
            var result = new Intent();
            result.PutExtra("selected_dir", path);
            SetResult(Result.Ok, result);
            Finish();
        }
    }
}
