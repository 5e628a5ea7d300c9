/*
 * Lets the user review, remove and add subtitle attachments, then hands the edited list back to
 * the calling activity. The list arrives as serialized bytes in the "attachments" extra and lives
 * in _attachments while the screen is open. Every change rebuilds the ListView through CreateList,
 * so row positions always match list indexes. Adding goes through a file picker started with
 * request code 1000, whose reply OnActivityResult reads. Save writes the list to a file and
 * returns that file's path, not the bytes, in the result intent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using Compass.FilePicker;
using CyvaRex.Helpers;
using CyvaRex.Serialization;
using CyvaRex.Subtitle;
using Settings = CyvaRex.Helpers.Settings;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;

namespace CyvaRex
{
    [Activity(Label = "Attachments", ConfigurationChanges = ConfigChanges.Orientation |
                  ConfigChanges.ScreenSize)]
    public class AttachmentsEditor : global::AndroidX.AppCompat.App.AppCompatActivity
    {
        private List<SubtitleAttachment> _attachments;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.activityAttachmentsEditor);

            // Load attachments
            _attachments = BinarySerializer.DeserializeAs<List<SubtitleAttachment>>(Intent.Extras.GetByteArray("attachments"));

            // Remove an attachment [ListView]
            var attachmentsList = FindViewById<ListView>(Resource.Id.attachmentsList);
            // The tapped position indexes _attachments directly, which holds because CreateList
            // builds the rows from that list in order. Yes removes the entry and redraws the list,
            // and No just closes the dialog.
            attachmentsList.ItemClick += delegate (object sender, AdapterView.ItemClickEventArgs e)
            {
                var builder = new AlertDialog.Builder(this);
                builder.SetMessage($"Remove the attachment \"{_attachments[e.Position].Filename}\"?");
                builder.SetPositiveButton("Yes", delegate (object a, DialogClickEventArgs b)
                {
                    _attachments.RemoveAt(e.Position);
                    CreateList();
                });
                builder.SetNegativeButton("No", delegate (object a, DialogClickEventArgs b) { return; });
                builder.Show();
            };

            CreateList();
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            var inflater = new MenuInflater(this);
            inflater.Inflate(Resource.Menu.AttachmentsEditorMenu, menu);
            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                // Add an attachment from a file
                case Resource.Id.attachmentsEditorMenu_add:
                    // Request code 1000 must match the check in OnActivityResult, or the picked
                    // file is ignored.
                    var intent = new Intent(this, typeof(FilePickerActivity));
                    intent.PutExtra("directory_name", "");
                    intent.PutExtra("initial_directory", Settings.FilePickerLocation);
                    intent.PutExtra("mode", 1);
                    StartActivityForResult(intent, 1000);
                    break;
                // Save and Exit
                case Resource.Id.attachmentsEditorMenu_saveAndExit:
                    Save();
                    break;
            }

            return base.OnOptionsItemSelected(item);
        }

        private void CreateList()
        {
            // Each row shows the filename followed by its kind in brackets, such as "font.ttf
            // (Font)". A new adapter replaces the old one on every call.
            var names = _attachments.Select(attachment => $"{attachment.Filename} ({attachment.Type})").ToArray();
            var attachmentsList = FindViewById<ListView>(Resource.Id.attachmentsList);
            attachmentsList.Adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleListItem1, names);
        }

        private void Save()
        {
            // The list goes to attachments.bin in the app's external files directory and
            // overwrites any earlier copy. The caller gets only the path and has to read and
            // deserialize the file itself.
            var path = Path.Combine(AndroidHelper.ExtDataDir, "attachments.bin");
            File.WriteAllBytes(path, BinarySerializer.SerializeAsBytes(_attachments));

            var retIntent = new Intent();
            retIntent.PutExtra("attachments", path);
            SetResult(Result.Ok, retIntent);

            Finish();
        }

        /// <summary>
        /// Back goes through this dialog instead of the base handler, so the screen closes only
        /// through Save or Finish. Leaving without saving sets no result, so the caller sees a
        /// cancelled result.
        /// </summary>
        public override void OnBackPressed()
        {
            var builder = new AlertDialog.Builder(this);
            builder.SetMessage("Are you sure you want to exit Attachments?");

            builder.SetPositiveButton("Save and Exit", delegate (object sender, DialogClickEventArgs e) { Save(); });
            builder.SetNegativeButton("Exit without Saving", delegate (object sender, DialogClickEventArgs e) { Finish(); });
            builder.SetNeutralButton("Cancel", delegate (object sender, DialogClickEventArgs e) { return; });
            builder.SetCancelable(true);

            builder.Show();
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            // Ignores replies to other requests and cancelled picks.
            if (requestCode != 1000 || resultCode != Result.Ok) return;

            try
            {
                // The picker returns the chosen file's path under "selected_dir". The extension
                // test ignores case, so .TTF and .Otf count as fonts and everything else counts as
                // a graphic. The file is read before Add runs, so a missing extra or an unreadable
                // file throws into the catch and leaves the list unchanged.
                var filepath = data.GetStringExtra("selected_dir");
                var extension = Path.GetExtension(filepath).ToLower();
                _attachments.Add(new SubtitleAttachment
                {
                    Filename = Path.GetFileName(filepath),
                    Type = extension == ".ttf" || extension == ".otf" ? AttachmentType.Font : AttachmentType.Graphic,
                    Data = File.ReadAllBytes(filepath)
                });
                CreateList();
            }
            catch (Exception e)
            {
                AndroidHelper.ErrorBox(this, e);
            }
        }
    }
}
