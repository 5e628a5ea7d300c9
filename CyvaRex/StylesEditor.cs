/*
 * Lets the user edit a list of subtitle styles that arrives as a serialized byte array under the
 * "styles" intent extra, and returns the edited list the same way on save. The shared state is the
 * list plus the index of the style being edited. Every button, checkbox, spinner and menu handler
 * reads or writes _subtitleStyles[_stylesIndex], and most then call RefreshStyle to copy that
 * style back into the views. CreateSpinner rebuilds the style selector whenever names or the list
 * length change, and it runs before the RefreshStyle call that selects the index. New styles come
 * from a copy of a default style or from an .ass file chosen in a picker activity, whose result
 * arrives in OnActivityResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Compass.FilePicker;
using Android.Content.PM;
using Android.Gms.Ads;
using CyvaRex.Helpers;
using CyvaRex.Serialization;
using CyvaRex.Subtitle;
using Color = Android.Graphics.Color;
using Settings = CyvaRex.Helpers.Settings;
using AndroidX.AppCompat.App;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;
using MonoDroid.ColorPickers;

namespace CyvaRex
{
    /// <summary>
    /// Because the activity declares orientation and screen size changes as handled, rotating the
    /// device does not recreate it, so unsaved edits held in _subtitleStyles survive a rotation.
    /// </summary>
    [Activity(Label = "Styles Editor", ConfigurationChanges = ConfigChanges.Orientation |
                  ConfigChanges.ScreenSize)]
    public class StylesEditor : global::AndroidX.AppCompat.App.AppCompatActivity, IInterstitialAdDisplayer
    {
        /// <summary>
        /// Working copy of every style being edited. Only Save sends it back to the caller, so
        /// leaving any other way discards all changes made here.
        /// </summary>
        private List<SubtitleStyle> _subtitleStyles;
        /// <summary>
        /// Position of the style being edited, shared by the list and the style spinner. Every
        /// handler indexes the list with it, so it must stay within 0..Count-1; the add, delete and
        /// import paths adjust it after changing the list.
        /// </summary>
        private int _stylesIndex;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.activityStylesEditor);

            // Ads are set up only when the caller did not pass isLicensed as true. A missing extra
            // defaults to false and counts as unlicensed.
            if (!Intent.GetBooleanExtra("isLicensed", false))
            {
                InterstitialAd = new InterstitialAd(this)
                {
                    AdUnitId = "ca-app-pub-0000000000000000/0000000000"
                };
                var requestbuilder = new AdRequest.Builder();
                InterstitialAd.LoadAd(requestbuilder.Build());
                // The listener is given this activity, which exposes the ad through the
                // InterstitialAd property declared further down.
                InterstitialAd.AdListener = new Helpers.AdListener(this);
            }

            // Load styles
            _subtitleStyles = BinarySerializer.DeserializeAs<List<SubtitleStyle>>(Intent.Extras.GetByteArray("styles"));
            // Add default style if subtitle has no styles
            if (_subtitleStyles.Count == 0)
            {
                // The serialize-then-deserialize round trip builds new style objects. Edits made
                // here therefore change copies, never SubtitleStyle.DefaultStyles itself, which
                // the add-style menu also copies from.
                _subtitleStyles = BinarySerializer.DeserializeAs<List<SubtitleStyle>>(
                    BinarySerializer.SerializeAsBytes(SubtitleStyle.DefaultStyles));
            }

            // Set styles [Spinner]
            var stylesSelector = FindViewById<Spinner>(Resource.Id.stylesEditorSelectStyle);
            // Choosing a name makes that style current. The spinner position equals the list index
            // because CreateSpinner fills the adapter from the list in order.
            stylesSelector.ItemSelected += delegate (object sender, AdapterView.ItemSelectedEventArgs e)
            {
                _stylesIndex = e.Position;
                RefreshStyle();
            };

            // Set styles name [Button]
            var stylesSetNameButton = FindViewById<Button>(Resource.Id.stylesEditorSetNameButton);
            stylesSetNameButton.Click += delegate
            {
                var builder = new AlertDialog.Builder(this);
                var view = LayoutInflater.Inflate(Resource.Layout.promptText, null);
                var editText = view.FindViewById<EditText>(Resource.Id.textPromptInput);
                // The prompt is prefilled with the current name, so the user edits it rather than
                // retyping it.
                editText.Text = _subtitleStyles[_stylesIndex].Name;

                builder.SetView(view);
                builder.SetMessage("Enter Style Name");

                builder.SetPositiveButton(GetString(Resource.String.message_ok), delegate (object s, DialogClickEventArgs args)
                {
                    // Commas and line breaks are removed because an ASS style is stored as one
                    // comma-separated line, and either character would split or break its fields.
                    // For example, "Main, Top" becomes "Main Top".
                    var name = editText.Text.Replace(",", "").Replace("\n", "");
                    // The current style is excluded by reference, so confirming an unchanged name
                    // is accepted. A match with any other style rejects the input and leaves the
                    // name as it was.
                    if (_subtitleStyles.Any(style => style.Name == name && style != _subtitleStyles[_stylesIndex]))
                    {
                        AndroidHelper.MessageBox(this, "Error",
                            $"There already is a style named \"{name}\"");
                        return;
                    }

                    // This check runs on the stripped text, so input made only of commas or line
                    // breaks also counts as blank.
                    if (string.IsNullOrEmpty(name))
                    {
                        AndroidHelper.MessageBox(this, "Error", "Style name cannot be blank");
                        return;
                    }

                    _subtitleStyles[_stylesIndex].Name = name;
                    // The adapter is rebuilt so the selector shows the new name. RefreshStyle then
                    // selects _stylesIndex again, so the renamed style stays current.
                    CreateSpinner();
                    RefreshStyle();
                    ((Dialog)s).Dismiss();
                });
                builder.SetNegativeButton(GetString(Resource.String.message_cancel), delegate (object s, DialogClickEventArgs args) { ((Dialog)s).Dismiss(); });

                builder.Create().Show();
            };

            // Set font [Button]
            var stylesFontButton = FindViewById<Button>(Resource.Id.stylesEditorFontButton);
            stylesFontButton.Click += delegate
            {
                var builder = new AlertDialog.Builder(this);
                var view = LayoutInflater.Inflate(Resource.Layout.promptText, null);
                var editText = view.FindViewById<EditText>(Resource.Id.textPromptInput);
                editText.Text = _subtitleStyles[_stylesIndex].Fontname;

                builder.SetView(view);
                builder.SetMessage("Enter Font Name");

                builder.SetPositiveButton(GetString(Resource.String.message_ok), delegate (object s, DialogClickEventArgs args)
                {
                    // Font names get the same comma and line-break stripping as style names, but
                    // no blank or uniqueness check, so an empty font name is stored as is.
                    _subtitleStyles[_stylesIndex].Fontname = editText.Text.Replace(",", "").Replace("\n", "");
                    RefreshStyle();
                    ((Dialog)s).Dismiss();
                });
                builder.SetNegativeButton(GetString(Resource.String.message_cancel), delegate (object s, DialogClickEventArgs args) { ((Dialog)s).Dismiss(); });

                builder.Create().Show();
            };

            // Set font size [Button]
            var stylesSetFontSizeButton = FindViewById<Button>(Resource.Id.stylesEditorFontSizeButton);
            stylesSetFontSizeButton.Click += delegate
            {
                var builder = new AlertDialog.Builder(this);
                var view = LayoutInflater.Inflate(Resource.Layout.promptText, null);
                var editText = view.FindViewById<EditText>(Resource.Id.textPromptInput);
                // Formatting with the invariant culture matches the invariant parse in the OK
                // handler. A size of 20.5 therefore shows as "20.5" and reads back correctly
                // whatever the device locale.
                editText.Text = _subtitleStyles[_stylesIndex].Fontsize.ToString(CultureInfo.InvariantCulture);

                builder.SetView(view);
                builder.SetMessage("Enter Font Size");

                builder.SetPositiveButton(GetString(Resource.String.message_ok), delegate (object s, DialogClickEventArgs args)
                {
                    try
                    {
                        // NumberStyles.Float accepts a sign, a decimal point and an exponent, but
                        // no thousands separator. "2e1" gives 20, while "1,5" or empty text throws
                        // and lands in the catch.
                        _subtitleStyles[_stylesIndex].Fontsize = float.Parse(editText.Text, NumberStyles.Float, CultureInfo.InvariantCulture);
                        RefreshStyle();
                        ((Dialog)s).Dismiss();
                    }
                    catch
                    {
                        ((Dialog)s).Dismiss();
                        // When parsing fails the assignment never happens, so the style keeps its
                        // previous font size. The catch is untyped, so an exception from
                        // RefreshStyle shows this same message.
                        AndroidHelper.MessageBox(this, "Error", "Value is not a valid float");
                    }
                });
                builder.SetNegativeButton(GetString(Resource.String.message_cancel), delegate (object s, DialogClickEventArgs args) { ((Dialog)s).Dismiss(); });

                builder.Create().Show();
            };

            // Set primary color [Button]
            var stylesSetPrimaryColorButton = FindViewById<Button>(Resource.Id.stylesEditorPickPrimaryColorButton);
            stylesSetPrimaryColorButton.Click += delegate
            {
                // The picker starts from the colour shown in the primary panel, which RefreshStyle
                // keeps equal to the style's PrimaryColour.
                var picker = new ColorPickerDialog(this, FindViewById<ColorPickerPanelView>(Resource.Id.stylesEditorPrimaryColor).Color);
                picker.AlphaSliderVisible = true;
                // Each ColorChanged event converts the Android colour to an AssColor, stores it in
                // the current style, and redraws the panels through RefreshStyle.
                picker.ColorChanged += delegate (object o, ColorChangedEventArgs args)
                {
                    _subtitleStyles[_stylesIndex].PrimaryColour = AssColor.FromAndroidColor(args.Color);
                    RefreshStyle();
                };
                // Each click creates a new picker, and that picker is disposed when its dialog
                // closes.
                picker.DismissEvent += delegate { picker.Dispose(); };
                picker.Show();
            };

            // Set secondary color [Button]
            var stylesSetSecondaryColorButton = FindViewById<Button>(Resource.Id.stylesEditorPickSecondaryColorButton);
            // The secondary, outline and back colour buttons repeat the primary colour flow. Each
            // one reads its own panel and writes its own colour property on the current style.
            stylesSetSecondaryColorButton.Click += delegate
            {
                var picker = new ColorPickerDialog(this, FindViewById<ColorPickerPanelView>(Resource.Id.stylesEditorSecondaryColor).Color);
                picker.AlphaSliderVisible = true;
                picker.ColorChanged += delegate (object o, ColorChangedEventArgs args)
                {
                    _subtitleStyles[_stylesIndex].SecondaryColour = AssColor.FromAndroidColor(args.Color);
                    RefreshStyle();
                };
                picker.DismissEvent += delegate { picker.Dispose(); };
                picker.Show();
            };

            // Set outline color [Button]
            var stylesSetOutlineColorButton = FindViewById<Button>(Resource.Id.stylesEditorPickOutlineColorButton);
            stylesSetOutlineColorButton.Click += delegate
            {
                var picker = new ColorPickerDialog(this, FindViewById<ColorPickerPanelView>(Resource.Id.stylesEditorOutlineColor).Color);
                picker.AlphaSliderVisible = true;
                picker.ColorChanged += delegate (object o, ColorChangedEventArgs args)
                {
                    _subtitleStyles[_stylesIndex].OutlineColour = AssColor.FromAndroidColor(args.Color);
                    RefreshStyle();
                };
                picker.DismissEvent += delegate { picker.Dispose(); };
                picker.Show();
            };

            // Set back color [Button]
            var stylesSetBackColorButton = FindViewById<Button>(Resource.Id.stylesEditorPickBackColorButton);
            stylesSetBackColorButton.Click += delegate
            {
                var picker = new ColorPickerDialog(this, FindViewById<ColorPickerPanelView>(Resource.Id.stylesEditorBackColor).Color);
                picker.AlphaSliderVisible = true;
                picker.ColorChanged += delegate (object o, ColorChangedEventArgs args)
                {
                    _subtitleStyles[_stylesIndex].BackColour = AssColor.FromAndroidColor(args.Color);
                    RefreshStyle();
                };
                picker.DismissEvent += delegate { picker.Dispose(); };
                picker.Show();
            };

            // Set character spacing [Button]
            var stylesSetCharacterSpacingButton = FindViewById<Button>(Resource.Id.stylesEditorSpacingButton);
            // The spacing, rotation, outline width and shadow distance prompts repeat the font
            // size flow. Each uses an invariant-culture float, closes the dialog either way, and
            // shows an error box that leaves the old value on bad input.
            stylesSetCharacterSpacingButton.Click += delegate
            {
                var builder = new AlertDialog.Builder(this);
                var view = LayoutInflater.Inflate(Resource.Layout.promptText, null);
                var editText = view.FindViewById<EditText>(Resource.Id.textPromptInput);
                editText.Text = _subtitleStyles[_stylesIndex].Spacing.ToString(CultureInfo.InvariantCulture);

                builder.SetView(view);
                builder.SetMessage("Enter Character Spacing (px)");

                builder.SetPositiveButton(GetString(Resource.String.message_ok), delegate (object s, DialogClickEventArgs args)
                {
                    try
                    {
                        _subtitleStyles[_stylesIndex].Spacing = float.Parse(editText.Text, NumberStyles.Float, CultureInfo.InvariantCulture);
                        RefreshStyle();
                        ((Dialog)s).Dismiss();
                    }
                    catch
                    {
                        ((Dialog)s).Dismiss();
                        AndroidHelper.MessageBox(this, "Error", "Value is not a valid float");
                    }
                });
                builder.SetNegativeButton(GetString(Resource.String.message_cancel), delegate (object s, DialogClickEventArgs args) { ((Dialog)s).Dismiss(); });

                builder.Create().Show();
            };

            // Set font rotation [Button]
            var stylesSetFontRotationButton = FindViewById<Button>(Resource.Id.stylesEditorFontRotationButton);
            stylesSetFontRotationButton.Click += delegate
            {
                var builder = new AlertDialog.Builder(this);
                var view = LayoutInflater.Inflate(Resource.Layout.promptText, null);
                var editText = view.FindViewById<EditText>(Resource.Id.textPromptInput);
                editText.Text = _subtitleStyles[_stylesIndex].Rotation.ToString(CultureInfo.InvariantCulture);

                builder.SetView(view);
                builder.SetMessage("Enter Rotation Angle at Z Axis (degree)");

                builder.SetPositiveButton(GetString(Resource.String.message_ok), delegate (object s, DialogClickEventArgs args)
                {
                    try
                    {
                        // A leading sign is allowed by NumberStyles.Float, so negative angles such
                        // as -15 are accepted.
                        _subtitleStyles[_stylesIndex].Rotation = float.Parse(editText.Text, NumberStyles.Float, CultureInfo.InvariantCulture);
                        RefreshStyle();
                        ((Dialog)s).Dismiss();
                    }
                    catch
                    {
                        ((Dialog)s).Dismiss();
                        AndroidHelper.MessageBox(this, "Error", "Value is not a valid float");
                    }
                });
                builder.SetNegativeButton(GetString(Resource.String.message_cancel), delegate (object s, DialogClickEventArgs args) { ((Dialog)s).Dismiss(); });

                builder.Create().Show();
            };

            // Set outline width [Button]
            var stylesSetOutlineWidthButton = FindViewById<Button>(Resource.Id.stylesEditorOutlineWidthButton);
            stylesSetOutlineWidthButton.Click += delegate
            {
                var builder = new AlertDialog.Builder(this);
                var view = LayoutInflater.Inflate(Resource.Layout.promptText, null);
                var editText = view.FindViewById<EditText>(Resource.Id.textPromptInput);
                editText.Text = _subtitleStyles[_stylesIndex].Outline.ToString(CultureInfo.InvariantCulture);

                builder.SetView(view);
                builder.SetMessage("Enter Outline Width (px)");

                builder.SetPositiveButton(GetString(Resource.String.message_ok), delegate (object s, DialogClickEventArgs args)
                {
                    try
                    {
                        _subtitleStyles[_stylesIndex].Outline = float.Parse(editText.Text, NumberStyles.Float, CultureInfo.InvariantCulture);
                        RefreshStyle();
                        ((Dialog)s).Dismiss();
                    }
                    catch
                    {
                        ((Dialog)s).Dismiss();
                        AndroidHelper.MessageBox(this, "Error", "Value is not a valid float");
                    }
                });
                builder.SetNegativeButton(GetString(Resource.String.message_cancel), delegate (object s, DialogClickEventArgs args) { ((Dialog)s).Dismiss(); });

                builder.Create().Show();
            };

            // Set shadow distance [Button]
            var stylesSetShadowDistanceButton = FindViewById<Button>(Resource.Id.stylesEditorShadowDistanceButton);
            stylesSetShadowDistanceButton.Click += delegate
            {
                var builder = new AlertDialog.Builder(this);
                var view = LayoutInflater.Inflate(Resource.Layout.promptText, null);
                var editText = view.FindViewById<EditText>(Resource.Id.textPromptInput);
                editText.Text = _subtitleStyles[_stylesIndex].Shadow.ToString(CultureInfo.InvariantCulture);

                builder.SetView(view);
                builder.SetMessage("Enter Shadow Distance (px)");

                builder.SetPositiveButton(GetString(Resource.String.message_ok), delegate (object s, DialogClickEventArgs args)
                {
                    try
                    {
                        _subtitleStyles[_stylesIndex].Shadow = float.Parse(editText.Text, NumberStyles.Float, CultureInfo.InvariantCulture);
                        RefreshStyle();
                        ((Dialog)s).Dismiss();
                    }
                    catch
                    {
                        ((Dialog)s).Dismiss();
                        AndroidHelper.MessageBox(this, "Error", "Value is not a valid float");
                    }
                });
                builder.SetNegativeButton(GetString(Resource.String.message_cancel), delegate (object s, DialogClickEventArgs args) { ((Dialog)s).Dismiss(); });

                builder.Create().Show();
            };

            // Set bold [CheckBox]
            var stylesBoldCheckbox = FindViewById<CheckBox>(Resource.Id.stylesEditorBoldCheckbox);
            // The checkbox handlers write straight into the current style without calling
            // RefreshStyle, because the box already shows its new state. When RefreshStyle sets
            // Checked to a different value, this event fires and writes back the value just read
            // from the style, which leaves the style unchanged.
            stylesBoldCheckbox.CheckedChange += delegate (object sender, CompoundButton.CheckedChangeEventArgs e)
            {
                _subtitleStyles[_stylesIndex].Bold = e.IsChecked;
            };

            // Set italic [CheckBox]
            var stylesItalicCheckbox = FindViewById<CheckBox>(Resource.Id.stylesEditorItalicCheckbox);
            stylesItalicCheckbox.CheckedChange += delegate (object sender, CompoundButton.CheckedChangeEventArgs e)
            {
                _subtitleStyles[_stylesIndex].Italic = e.IsChecked;
            };

            // Set underline [CheckBox]
            var stylesUnderlineCheckbox = FindViewById<CheckBox>(Resource.Id.stylesEditorUnderlineCheckbox);
            stylesUnderlineCheckbox.CheckedChange += delegate (object sender, CompoundButton.CheckedChangeEventArgs e)
            {
                _subtitleStyles[_stylesIndex].Underline = e.IsChecked;
            };

            // Set strikethrough [CheckBox]
            var stylesStrikethroughCheckbox = FindViewById<CheckBox>(Resource.Id.stylesEditorStrikeoutCheckbox);
            stylesStrikethroughCheckbox.CheckedChange += delegate (object sender, CompoundButton.CheckedChangeEventArgs e)
            {
                _subtitleStyles[_stylesIndex].Strikeout = e.IsChecked;
            };

            // Set background toggle [CheckBox]
            var stylesBackgroundToggleCheckbox = FindViewById<CheckBox>(Resource.Id.stylesEditorOpaqueBoxToggleCheckbox);
            stylesBackgroundToggleCheckbox.CheckedChange += delegate (object sender, CompoundButton.CheckedChangeEventArgs e)
            {
                _subtitleStyles[_stylesIndex].OpaqueBox = e.IsChecked;
            };

            // Set text alignment [Spinner]
            var alignmentAdapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleSpinnerDropDownItem,
                new[]
                {
                        "Bottom Left", "Bottom Center", "Bottom Right",
                        "Middle Left", "Middle Center", "Middle Right",
                        "Top Left", "Top Center", "Top Right"
                });
            // The alignment entries run bottom row first, left to right, matching the numpad-style
            // positions 1 to 9 used for ASS alignment.
            alignmentAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            var alignmentSpinner = FindViewById<Spinner>(Resource.Id.stylesEditorTextAlignmentSpinner);
            alignmentSpinner.Adapter = alignmentAdapter;
            alignmentSpinner.ItemSelected += delegate (object sender, AdapterView.ItemSelectedEventArgs e)
            {
                // Spinner positions 0..8 become Alignment values 1..9. For example, "Middle
                // Center" at position 4 is stored as 5, and RefreshStyle subtracts 1 to select it
                // again.
                _subtitleStyles[_stylesIndex].Alignment = e.Position + 1;
            };

            // Set text encoding [Spinner]
            var encodingAdapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleSpinnerDropDownItem,
                new[]
                {
                    "0 - ANSI",
                    "1 - Default",
                    "2 - Symbol",
                    "77 - Mac",
                    "128 - Shift_JIS",
                    "129 - Hangeul",
                    "130 - Johan",
                    "134 - GB2312",
                    "136 - Chinese BIG5",
                    "161 - Greek",
                    "162 - Turkish",
                    "163 - Vietnamese",
                    "177 - Hebrew",
                    "178 - Arabic",
                    "186 - Baltic",
                    "204 - Russian",
                    "222 - Thai",
                    "238 - East European",
                    "255 - OEM"
                });
            // Each encoding entry starts with its numeric code. The handler below reads that code,
            // and the switch in RefreshStyle depends on this exact order of entries.
            encodingAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            var encodingSpinner = FindViewById<Spinner>(Resource.Id.stylesEditorTextEncodingSpinner);
            encodingSpinner.Adapter = encodingAdapter;
            encodingSpinner.ItemSelected += delegate (object sender, AdapterView.ItemSelectedEventArgs e)
            {
                try
                {
                    // The code is taken from the entry text itself: "134 - GB2312" splits on
                    // spaces into "134" first, and that parses to 134.
                    _subtitleStyles[_stylesIndex].Encoding =
                        int.Parse(((sender as Spinner).SelectedItem.ToString().Split(' ')).FirstOrDefault());
                } catch
                {
                    // If the text does not parse, or the sender is not a Spinner, the encoding
                    // falls back to 0, the first entry.
                    _subtitleStyles[_stylesIndex].Encoding = 0;
                }
            };

            // Finish
            CreateSpinner();
            // CreateSpinner has filled the style selector by this point, so RefreshStyle can
            // select _stylesIndex, which is still 0 here.
            RefreshStyle();
        }

        /// <summary>
        /// Adds the editor's menu items, then returns whatever the base implementation returns.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            var inflater = new MenuInflater(this);
            inflater.Inflate(Resource.Menu.StyleEditorMenu, menu);
            return base.OnCreateOptionsMenu(menu);
        }

        /// <summary>
        /// Each case either opens a dialog that edits the current style or changes the list itself.
        /// Every case, handled or not, ends by returning the base implementation's result.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                // Set margins
                case Resource.Id.stylesEditorMenu_margin:
                    {
                        var builder = new AlertDialog.Builder(this);
                        // A three-field prompt is filled with the current left, right and vertical
                        // margins, each formatted with the invariant culture so it parses back the
                        // same way.
                        var view = LayoutInflater.Inflate(Resource.Layout.promptTextThreeInput, null);
                        var value1 = view.FindViewById<EditText>(Resource.Id.textPrompt_1);
                        var value2 = view.FindViewById<EditText>(Resource.Id.textPrompt_2);
                        var value3 = view.FindViewById<EditText>(Resource.Id.textPrompt_3);
                        value1.Hint = "Left Margin";
                        value2.Hint = "Right Margin";
                        value3.Hint = "Vertical Margin";
                        value1.Text = _subtitleStyles[_stylesIndex].MarginL.ToString(CultureInfo.InvariantCulture);
                        value2.Text = _subtitleStyles[_stylesIndex].MarginR.ToString(CultureInfo.InvariantCulture);
                        value3.Text = _subtitleStyles[_stylesIndex].MarginV.ToString(CultureInfo.InvariantCulture);

                        builder.SetView(view);
                        builder.SetMessage("Enter the Margins (px)");

                        builder.SetPositiveButton(GetString(Resource.String.message_ok), delegate (object s, DialogClickEventArgs args)
                        {
                            try
                            {
                                // The three fields are parsed and stored one after another. An
                                // error in any field shows the float error box.
                                _subtitleStyles[_stylesIndex].MarginL = float.Parse(value1.Text, NumberStyles.Float, CultureInfo.InvariantCulture);
                                _subtitleStyles[_stylesIndex].MarginR = float.Parse(value2.Text, NumberStyles.Float, CultureInfo.InvariantCulture);
                                _subtitleStyles[_stylesIndex].MarginV = float.Parse(value3.Text, NumberStyles.Float, CultureInfo.InvariantCulture);
                                RefreshStyle();
                                ((Dialog)s).Dismiss();
                            }
                            catch
                            {
                                ((Dialog)s).Dismiss();
                                AndroidHelper.MessageBox(this, "Error", "Value is not a valid float");
                            }
                        });
                        builder.SetNegativeButton(GetString(Resource.String.message_cancel), delegate (object s0, DialogClickEventArgs e0)
                        {
                            ((Dialog)s0).Dismiss();
                        });

                        builder.Create().Show();
                        break;
                    }
                // Set scaling
                case Resource.Id.stylesEditorMenu_scaling:
                    {
                        var builder = new AlertDialog.Builder(this);
                        // A two-field prompt holds the X and Y scale in percent. For example,
                        // entering 150 and 100 stretches text horizontally by half.
                        var view = LayoutInflater.Inflate(Resource.Layout.promptNumberPairs, null);
                        var pair1 = view.FindViewById<EditText>(Resource.Id.promptValuePair_1);
                        var pair2 = view.FindViewById<EditText>(Resource.Id.promptValuePair_2);
                        pair1.Hint = "X";
                        pair2.Hint = "Y";
                        pair1.Text = _subtitleStyles[_stylesIndex].ScaleX.ToString(CultureInfo.InvariantCulture);
                        pair2.Text = _subtitleStyles[_stylesIndex].ScaleY.ToString(CultureInfo.InvariantCulture);

                        builder.SetView(view);
                        builder.SetMessage("Enter Scale of X and Y dimension (%)");

                        builder.SetPositiveButton(GetString(Resource.String.message_ok), delegate (object s, DialogClickEventArgs args)
                        {
                            try
                            {
                                // These use the same invariant float parse as the single-value
                                // prompts, so a value like "1,5" is rejected rather than read as a
                                // decimal.
                                _subtitleStyles[_stylesIndex].ScaleX = float.Parse(pair1.Text, NumberStyles.Float, CultureInfo.InvariantCulture);
                                _subtitleStyles[_stylesIndex].ScaleY = float.Parse(pair2.Text, NumberStyles.Float, CultureInfo.InvariantCulture);
                                RefreshStyle();
                                ((Dialog)s).Dismiss();
                            }
                            catch
                            {
                                ((Dialog)s).Dismiss();
                                AndroidHelper.MessageBox(this, "Error", "Value is not a valid float");
                            }
                        });
                        builder.SetNegativeButton(GetString(Resource.String.message_cancel), delegate (object s, DialogClickEventArgs args)
                        {
                            ((Dialog)s).Dismiss();
                        });

                        builder.Create().Show();
                        break;
                    }
                // Save and Exit
                case Resource.Id.stylesEditorMenu_saveAndExit:
                    // Save serializes the list into the result and finishes the activity.
                    Save();
                    break;
                // Add New Style
                case Resource.Id.stylesEditorMenu_addNew:
                    {
                        // The serialize round trip gives the new style its own copy of the first
                        // default style, so editing it never changes DefaultStyles[0].
                        var newStyle = BinarySerializer.DeserializeAs<SubtitleStyle>(
                            BinarySerializer.SerializeAsBytes(SubtitleStyle.DefaultStyles[0]));
                        // If "New Style" is already taken, the name becomes "New Style (1)", then
                        // "New Style (2)", and so on.
                        newStyle.Name = DuplicateStyleName("New Style");
                        _subtitleStyles.Add(newStyle);
                        CreateSpinner();
                        // The adapter is rebuilt before the index moves to the new last entry, so
                        // RefreshStyle can select it. With 3 styles, the added one gets index 3.
                        _stylesIndex = _subtitleStyles.Count - 1;
                        RefreshStyle();
                        break;
                    }
                // Delete Current Style
                case Resource.Id.stylesEditorMenu_deleteCurrent:
                    // A single remaining style cannot be deleted. This keeps the list non-empty,
                    // so _stylesIndex stays valid for every handler.
                    if (_subtitleStyles.Count == 1)
                    {
                        AndroidHelper.MessageBox(this, "Error", "Cannot delete the last style in the list");
                        break;
                    }
                    if (_subtitleStyles.Count == 0)
                    {
                        AndroidHelper.MessageBox(this, "Error", "There are no styles to delete");
                        break;
                    }

                    var deleteBuilder = new AlertDialog.Builder(this);
                    deleteBuilder.SetMessage("Are you sure you want to delete this style?");

                    deleteBuilder.SetPositiveButton("Yes", delegate (object a, DialogClickEventArgs b) {
                        // After removal the index steps back only if it now points past the end.
                        // With 3 styles and index 2 deleted, the count becomes 2 and the index
                        // becomes 1, while deleting index 0 keeps 0 and shows the next style.
                        _subtitleStyles.RemoveAt(_stylesIndex);
                        if (_stylesIndex == _subtitleStyles.Count)
                        {
                            _stylesIndex--;
                        }

                        CreateSpinner();
                        RefreshStyle();
                    });
                    // Choosing "No" changes nothing; the dialog just closes.
                    deleteBuilder.SetNegativeButton("No", delegate(object a, DialogClickEventArgs b) { return; });

                    deleteBuilder.Show();
                    break;
                // Import Styles from File
                case Resource.Id.stylesEditorMenu_importStyles:
                    {
                        // The picker is started with request code 1000, which OnActivityResult
                        // checks. The extension filter travels as a serialized string array that
                        // holds ".ass".
                        var intent = new Intent(this, typeof(FilePickerActivity));
                        intent.PutExtra("directory_name", "");
                        intent.PutExtra("initial_directory", Settings.FilePickerLocation);
                        intent.PutExtra("mode", 1);
                        intent.PutExtra("filter", StringSerializer.SerializeAsString(new[] { ".ass" }));
                        StartActivityForResult(intent, 1000);
                        break;
                    }
            }

            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Rebuilds the style selector from the current names in list order, so spinner position i
        /// always names _subtitleStyles[i]. It swaps in a new adapter instead of updating the old
        /// one, and callers follow it with RefreshStyle to select the current index again.
        /// </summary>
        private void CreateSpinner()
        {
            var stylesArray = new string[_subtitleStyles.Count];
            for (var i = 0; i < stylesArray.Length; i++)
            {
                var currentStyle = _subtitleStyles[i];
                stylesArray[i] = currentStyle.Name;
            }
            var styleAdapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleSpinnerDropDownItem,
                stylesArray);
            styleAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            var stylesSelector = FindViewById<Spinner>(Resource.Id.stylesEditorSelectStyle);
            stylesSelector.Adapter = styleAdapter;
        }

        /// <summary>
        /// Copies every field of the current style into its label, colour panel, checkbox and
        /// spinner. It reads _subtitleStyles[_stylesIndex] with no bounds check, so callers must
        /// make the index valid before calling it.
        /// </summary>
        private void RefreshStyle()
        {
            var data = _subtitleStyles[_stylesIndex];
            var styleNameTextView = FindViewById<TextView>(Resource.Id.stylesEditorStyleTextLabelName);
            var styleFontNameTextView = FindViewById<TextView>(Resource.Id.stylesEditorStyleTextLabelFontname);
            var styleFontSizeTextView = FindViewById<TextView>(Resource.Id.stylesEditorStyleTextLabelFontsize);
            var stylePrimaryColorPanel = FindViewById<ColorPickerPanelView>(Resource.Id.stylesEditorPrimaryColor);
            var styleSecondaryColorPanel = FindViewById<ColorPickerPanelView>(Resource.Id.stylesEditorSecondaryColor);
            var styleOutlineColorPanel = FindViewById<ColorPickerPanelView>(Resource.Id.stylesEditorOutlineColor);
            var styleBackColorPanel = FindViewById<ColorPickerPanelView>(Resource.Id.stylesEditorBackColor);
            var styleSpacingTextView = FindViewById<TextView>(Resource.Id.stylesEditorStyleTextLabelSpacing);
            var styleRotationTextView = FindViewById<TextView>(Resource.Id.stylesEditorStyleTextLabelRotation);
            var styleOutlineTextView = FindViewById<TextView>(Resource.Id.stylesEditorStyleTextLabelOutlineWidth);
            var styleShadowTextView = FindViewById<TextView>(Resource.Id.stylesEditorStyleTextLabelShadowDistance);

            styleNameTextView.Text = "Name: " + data.Name;
            styleFontNameTextView.Text = "Font: " + data.Fontname;
            // These labels are formatted with the device culture, unlike the prompts. On a locale
            // that uses a decimal comma, a label can read "20,5px" while the prompt shows "20.5".
            styleFontSizeTextView.Text = string.Format("Fontsize: {0}px", data.Fontsize);
            styleSpacingTextView.Text = string.Format("Spacing: {0}px", data.Spacing);
            styleRotationTextView.Text = string.Format("Rotation: {0}°", data.Rotation);
            styleOutlineTextView.Text = string.Format("Outline Width: {0}px", data.Outline);
            styleShadowTextView.Text = string.Format("Shadow Distance: {0}px", data.Shadow);

            // Each AssColor is converted to an Android colour for its panel. The colour pickers
            // read these panels as their starting colour.
            stylePrimaryColorPanel.Color = data.PrimaryColour.ToAndroidColor();
            styleSecondaryColorPanel.Color = data.SecondaryColour.ToAndroidColor();
            styleOutlineColorPanel.Color = data.OutlineColour.ToAndroidColor();
            styleBackColorPanel.Color = data.BackColour.ToAndroidColor();

            var boldCheckbox = FindViewById<CheckBox>(Resource.Id.stylesEditorBoldCheckbox);
            var italicCheckbox = FindViewById<CheckBox>(Resource.Id.stylesEditorItalicCheckbox);
            var underlineCheckbox = FindViewById<CheckBox>(Resource.Id.stylesEditorUnderlineCheckbox);
            var strikethroughCheckbox = FindViewById<CheckBox>(Resource.Id.stylesEditorStrikeoutCheckbox);
            var opaqueBoxCheckBox = FindViewById<CheckBox>(Resource.Id.stylesEditorOpaqueBoxToggleCheckbox);
            
            boldCheckbox.Checked = data.Bold;
            italicCheckbox.Checked = data.Italic;
            underlineCheckbox.Checked = data.Underline;
            strikethroughCheckbox.Checked = data.Strikeout;
            opaqueBoxCheckBox.Checked = data.OpaqueBox;

            var stylesSelector = FindViewById<Spinner>(Resource.Id.stylesEditorSelectStyle);
            var textAlignmentSelector = FindViewById<Spinner>(Resource.Id.stylesEditorTextAlignmentSpinner);
            var textEncodingSelector = FindViewById<Spinner>(Resource.Id.stylesEditorTextEncodingSpinner);

            stylesSelector.SetSelection(_stylesIndex);
            // This is the inverse of the alignment handler: Alignment 5 selects position 4,
            // "Middle Center".
            textAlignmentSelector.SetSelection(data.Alignment - 1);
            // Maps an encoding code back to its row in the encoding spinner, for example 134 to
            // row 7. Any code not listed, such as 50, shows as row 0.
            switch (data.Encoding)
            {
                case 0:
                default:
                    textEncodingSelector.SetSelection(0);
                    break;
                case 1:
                    textEncodingSelector.SetSelection(1);
                    break;
                case 2:
                    textEncodingSelector.SetSelection(2);
                    break;
                case 77:
                    textEncodingSelector.SetSelection(3);
                    break;
                case 128:
                    textEncodingSelector.SetSelection(4);
                    break;
                case 129:
                    textEncodingSelector.SetSelection(5);
                    break;
                case 130:
                    textEncodingSelector.SetSelection(6);
                    break;
                case 134:
                    textEncodingSelector.SetSelection(7);
                    break;
                case 136:
                    textEncodingSelector.SetSelection(8);
                    break;
                case 161:
                    textEncodingSelector.SetSelection(9);
                    break;
                case 162:
                    textEncodingSelector.SetSelection(10);
                    break;
                case 163:
                    textEncodingSelector.SetSelection(11);
                    break;
                case 177:
                    textEncodingSelector.SetSelection(12);
                    break;
                case 178:
                    textEncodingSelector.SetSelection(13);
                    break;
                case 186:
                    textEncodingSelector.SetSelection(14);
                    break;
                case 204:
                    textEncodingSelector.SetSelection(15);
                    break;
                case 222:
                    textEncodingSelector.SetSelection(16);
                    break;
                case 238:
                    textEncodingSelector.SetSelection(17);
                    break;
                case 255:
                    textEncodingSelector.SetSelection(18);
                    break;
            }
        }

        /// <summary>
        /// Serializes the whole list with the same BinarySerializer used on input and returns it as
        /// the "styles" extra with Result.Ok, then closes. The caller must read that extra for the
        /// edits to take effect.
        /// </summary>
        private void Save()
        {
            var retIntent = new Intent();
            retIntent.PutExtra("styles", BinarySerializer.SerializeAsBytes(_subtitleStyles));
            SetResult(Result.Ok, retIntent);

            Finish();
        }

        /// <summary>
        /// Holds the ad created in OnCreate. It stays null when the caller passed isLicensed as
        /// true.
        /// </summary>
        public InterstitialAd InterstitialAd { get; set; }
        /// <summary>
        /// Back opens a choice instead of closing at once. The user can save and return the list,
        /// finish without setting a result (so the caller receives Canceled), or stay in the
        /// editor.
        /// </summary>
        public override void OnBackPressed()
        {
            var builder = new AlertDialog.Builder(this);
            builder.SetMessage("Are you sure you want to exit Styles Editor?");

            builder.SetPositiveButton("Save and Exit", delegate (object sender, DialogClickEventArgs e) { Save(); });
            builder.SetNegativeButton("Exit without Saving", delegate (object sender, DialogClickEventArgs e) { Finish(); });
            builder.SetNeutralButton("Cancel", delegate (object sender, DialogClickEventArgs e) { return; });
            builder.SetCancelable(true);

            builder.Show();
        }

        /// <summary>
        /// Returns the input if no style uses it, otherwise the first free "input (n)" with n
        /// starting at 1. If "Default" and "Default (1)" exist, the candidates go "Default",
        /// "Default (1)", then "Default (2)", which is returned.
        /// </summary>
        private string DuplicateStyleName(string input)
        {
            var newStr = input;
            var i = 0;
            // The lambda captures newStr, so each pass tests the latest candidate against the
            // current list.
            while (_subtitleStyles.Any(style => style.Name == newStr))
            {
                newStr = $"{input} ({i + 1})";
                i++;
            }

            return newStr;
        }

        /// <summary>
        /// Receives the file picker's result and appends every style from the chosen subtitle file
        /// to the list.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            // Results for any other request code are ignored.
            if (requestCode != 1000) return;
            switch (resultCode)
            {
                case Result.Canceled:
                // Cancelled or FirstUser results leave the list unchanged.
                case Result.FirstUser:
                    break;
                case Result.Ok:
                    // A non-cancelable progress dialog stays up while ParseSubtitle is awaited, so
                    // the user cannot edit the list during the import.
                    RunOnUiThread(async () =>
                    {
                        var progress = new ProgressDialog(this);
                        progress.Indeterminate = true;
                        progress.SetProgressStyle(ProgressDialogStyle.Spinner);
                        progress.SetMessage("Importing...");
                        progress.SetCancelable(false);
                        progress.Show();

                        SubtitleData subData;
                        try
                        {
                            // The picker returns the chosen file's path under the "selected_dir"
                            // extra.
                            var filepath = data.GetStringExtra("selected_dir");
                            subData = await SubtitleHelper.ParseSubtitle(filepath);
                            progress.Dismiss();
                        }
                        catch (Exception e)
                        {
                            progress.Dismiss();
                            // If parsing throws, the error is shown and the list is left
                            // untouched.
                            AndroidHelper.ErrorBox(this, e);
                            return;
                        }

                        if (subData != null)
                        {
                            foreach (var style in subData.Styles)
                            {
                                // Each style is renamed before it is added, so duplicates within
                                // the file are also resolved. With "Default" already present, two
                                // imported "Default" styles become "Default (1)" and "Default
                                // (2)".
                                style.Name = DuplicateStyleName(style.Name);
                                _subtitleStyles.Add(style);
                            }

                            CreateSpinner();
                            // The last imported style becomes current. If the file held no styles,
                            // this is the last existing style instead.
                            _stylesIndex = _subtitleStyles.Count - 1;
                            RefreshStyle();
                        }
                        else
                        {
                            AndroidHelper.MessageBox(this, "Error", "Unable to read subtitle file");
                        }
                    });
                    break;
                default:
                    // Any result other than Ok, Canceled or FirstUser throws here.
                    throw new ArgumentOutOfRangeException(nameof(resultCode), resultCode, null);
            }
        }
    }
}
