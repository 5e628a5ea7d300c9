/*
 * Shared Android utilities: app storage paths, file permission bits, modal message and error
 * dialogs, and random keys.
 */
using System;
using System.Security.Cryptography;
using Android.App;
using Android.Content;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;

namespace CyvaRex.Helpers
{
    public static class AndroidHelper
    {
        public static string DataDir => Application.Context.FilesDir.AbsolutePath;

        public static string ExtDataDir => Application.Context.GetExternalFilesDir(null).AbsolutePath;

        public static void SetFilePermissions(string path, bool canRead, bool canWrite, bool canExecute)
        {
            var file = new Java.IO.File(path);
            // Passing false for ownerOnly applies each permission to all users, not only the
            // owner.
            file.SetReadable(canRead, false);
            file.SetWritable(canWrite, false);
            file.SetExecutable(canExecute, false);
        }

        public static void MessageBox(Context context, string title, string message, EventHandler<DialogClickEventArgs> onOk = null, Action onClose = null)
        {
            // Back presses and outside taps cannot cancel the dialog, so it closes only through
            // OK. onClose runs on dismissal, after onOk.
            var dialog = new AlertDialog.Builder(context)
                .SetTitle(title)
                .SetMessage(message)
                .SetPositiveButton("OK", onOk ?? ((s, e) => { }))
                .SetCancelable(false)
                .Create();
            if (onClose != null)
            {
                dialog.DismissEvent += (s, e) => onClose();
            }
            dialog.Show();
        }

        public static void ErrorBox(Activity activity, Exception exception, bool finishActivity = false)
        {
            // With finishActivity set, the activity finishes once the error dialog is dismissed.
            MessageBox(activity, "Error", exception.Message, null, finishActivity ? activity.Finish : (Action)null);
        }

        public static string GetUniqueKey(int length)
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            char[] key = new char[length];
            for (int i = 0; i < length; i++)
            {
                // Each character is drawn uniformly from the 62 letters and digits by a
                // cryptographic generator. A length of 0 gives an empty string.
                key[i] = chars[RandomNumberGenerator.GetInt32(chars.Length)];
            }
            return new string(key);
        }
    }
}
