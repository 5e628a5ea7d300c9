// Stand-in for MonoDroid.ColorPickers: the dialog raises ColorChanged with the colour the user (the driver) picks; the panel shows a colour.
using System;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Views;

namespace MonoDroid.ColorPickers
{
    public class ColorChangedEventArgs : EventArgs
    {
        public ColorChangedEventArgs(Color color) { Color = color; }

        public Color Color { get; }
    }

    public class ColorPickerDialog : Android.App.AlertDialog
    {
        public ColorPickerDialog(Context context, Color initialColor) : base(context)
        {
            Color = initialColor;
            Title = "Pick a colour";
        }

        public Color Color { get; private set; }
        /// <summary>
        /// Only stored here; no slider is shown.
        /// </summary>
        public bool AlphaSliderVisible { get; set; }
        public event EventHandler<ColorChangedEventArgs> ColorChanged;

        // The user's pick
        public void Pick(Color color)
        {
            Color = color;
            ColorChanged?.Invoke(this, new ColorChangedEventArgs(color));
            Dismiss();
        }
    }

    [Register("monodroid/colorpickers/ColorPickerPanelView")]
    public class ColorPickerPanelView : View
    {
        public ColorPickerPanelView(Context context) : base(context) { }

        public Color Color { get; set; }
    }
}
