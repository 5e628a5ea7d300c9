using System.IO;
using Android.App;
using Android.Content;
using StandIn;
using Xunit;

namespace CyvaRex.Tests
{
    // What a user does on the phone, through the host's calls
    public static class Phone
    {
        /// <summary>
        /// The activity comes from the app's assembly; a file, when given, is handed over as if
        /// opened from outside.
        /// </summary>
        public static Activity Start(string file = null) => Host.Launch(typeof(MainActivity).Assembly, file);

        public static string Screen => Host.Screen();

        /// <summary>
        /// Fails unless an AlertDialog is open, so a missing dialog shows up where it was expected.
        /// </summary>
        public static AlertDialog Dialog => Assert.IsAssignableFrom<AlertDialog>(Host.OpenDialog);

        public static void Press(DialogButtonType button = DialogButtonType.Positive)
        {
            Dialog.GetButton((int)button).PerformClick();
            // Idle lets the button's handler and anything it posts finish before the next step.
            Idle();
        }

        public static void Menu(int itemId) => Host.SelectMenuItem(itemId);

        // The user's choice in the file picker the app opened
        public static void Pick(string path)
        {
            Assert.IsType<Compass.FilePicker.FilePickerActivity>(Host.Top).Choose(path);
            Idle();
        }

        /// <summary>
        /// Looks only inside the open dialog's view, not the activity.
        /// </summary>
        public static T Field<T>(int id) where T : Android.Views.View => Dialog.View.FindViewById<T>(id);

        public static void Idle() => Assert.True(Host.RunUntilIdle(), "the app did not become idle");

        // Past the first start's permission box and welcome box
        public static Activity StartedBefore(string file = null)
        {
            // Fresh wipes the device, so the first-start boxes always appear.
            Device.Fresh();
            Start();
            Press();
            Press();
            return file == null ? Host.Top : Start(file);
        }
    }
}
