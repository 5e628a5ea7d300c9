[assembly: global::Android.Runtime.ResourceDesignerAttribute("CyvaRex.Resource", IsApplication=true)]

namespace CyvaRex
{
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
	public partial class Resource
	{
		public partial class Id
		{
			public const int TheEditTextDialogField = 2131165240;
			public const int adView = 2131165186;
			public const int attachmentsEditorMenu_add = 2131165280;
			public const int attachmentsEditorMenu_saveAndExit = 2131165281;
			public const int attachmentsList = 2131165187;
			public const int autosaveInterval = 2131165302;
			public const int backOneFrame = 2131165222;
			public const int bufferingLayout = 2131165221;
			public const int currentTimeButton = 2131165257;
			public const int currentTimeButton1 = 2131165258;
			public const int displaySubMenu = 2131165300;
			public const int editingText = 2131165263;
			public const int editorAdView = 2131165227;
			public const int effectText = 2131165243;
			public const int elementsLimit = 2131165299;
			public const int enabledRendering = 2131165297;
			public const int endTimeHr = 2131165253;
			public const int endTimeMin = 2131165254;
			public const int endTimeMsec = 2131165256;
			public const int endTimeSec = 2131165255;
			public const int exoPlaybackPosition = 2131165223;
			public const int exoPlayerContainer = 2131165218;
			public const int exoPlayerViewStream = 2131165219;
			public const int exoSubtitleRenderer = 2131165220;
			public const int exo_progress = 2131165224;
			public const int forwardOneFrame = 2131165225;
			public const int isComment = 2131165259;
			public const int label_end = 2131165229;
			public const int label_start = 2131165228;
			public const int layerIndexText = 2131165245;
			public const int listFileHistory = 2131165185;
			public const int listView1 = 2131165226;
			public const int mainText = 2131165244;
			public const int marginVText = 2131165248;
			public const int marginXText = 2131165246;
			public const int marginYText = 2131165247;
			public const int menuAbout = 2131165278;
			public const int menuAttachments = 2131165293;
			public const int menuDeleteHistory = 2131165275;
			public const int menuImport = 2131165294;
			public const int menuLoadedFonts = 2131165277;
			public const int menuNewSub = 2131165273;
			public const int menuOpenSub = 2131165274;
			public const int menuOpenVideo = 2131165291;
			public const int menuProperties = 2131165295;
			public const int menuRemoveAd = 2131165279;
			public const int menuSave = 2131165289;
			public const int menuSaveAs = 2131165290;
			public const int menuSetStorageDirectory = 2131165276;
			public const int menuStyles = 2131165292;
			public const int miCopyText = 2131165282;
			public const int nameText = 2131165242;
			public const int originalScriptText = 2131165261;
			public const int performanceSubMenu = 2131165296;
			public const int playResX = 2131165268;
			public const int playResY = 2131165269;
			public const int promptValuePair_1 = 2131165234;
			public const int promptValuePair_2 = 2131165235;
			public const int scaleBorderAndShadow = 2131165272;
			public const int scrollThroughList = 2131165298;
			public const int startTimeHr = 2131165249;
			public const int startTimeMin = 2131165250;
			public const int startTimeMsec = 2131165252;
			public const int startTimeSec = 2131165251;
			public const int styleSpinner = 2131165241;
			public const int stylesEditorBackColor = 2131165209;
			public const int stylesEditorBoldCheckbox = 2131165211;
			public const int stylesEditorFontButton = 2131165192;
			public const int stylesEditorFontRotationButton = 2131165198;
			public const int stylesEditorFontSizeButton = 2131165194;
			public const int stylesEditorItalicCheckbox = 2131165212;
			public const int stylesEditorMenu_addNew = 2131165286;
			public const int stylesEditorMenu_deleteCurrent = 2131165287;
			public const int stylesEditorMenu_importStyles = 2131165288;
			public const int stylesEditorMenu_margin = 2131165283;
			public const int stylesEditorMenu_saveAndExit = 2131165285;
			public const int stylesEditorMenu_scaling = 2131165284;
			public const int stylesEditorOpaqueBoxToggleCheckbox = 2131165215;
			public const int stylesEditorOutlineColor = 2131165207;
			public const int stylesEditorOutlineWidthButton = 2131165200;
			public const int stylesEditorPickBackColorButton = 2131165210;
			public const int stylesEditorPickOutlineColorButton = 2131165208;
			public const int stylesEditorPickPrimaryColorButton = 2131165204;
			public const int stylesEditorPickSecondaryColorButton = 2131165206;
			public const int stylesEditorPrimaryColor = 2131165203;
			public const int stylesEditorSecondaryColor = 2131165205;
			public const int stylesEditorSelectStyle = 2131165188;
			public const int stylesEditorSetNameButton = 2131165190;
			public const int stylesEditorShadowDistanceButton = 2131165202;
			public const int stylesEditorSpacingButton = 2131165196;
			public const int stylesEditorStrikeoutCheckbox = 2131165214;
			public const int stylesEditorStyleTextLabelFontname = 2131165191;
			public const int stylesEditorStyleTextLabelFontsize = 2131165193;
			public const int stylesEditorStyleTextLabelName = 2131165189;
			public const int stylesEditorStyleTextLabelOutlineWidth = 2131165199;
			public const int stylesEditorStyleTextLabelRotation = 2131165197;
			public const int stylesEditorStyleTextLabelShadowDistance = 2131165201;
			public const int stylesEditorStyleTextLabelSpacing = 2131165195;
			public const int stylesEditorTextAlignmentSpinner = 2131165216;
			public const int stylesEditorTextEncodingSpinner = 2131165217;
			public const int stylesEditorUnderlineCheckbox = 2131165213;
			public const int synchPointText = 2131165265;
			public const int textPromptInput = 2131165236;
			public const int textPrompt_1 = 2131165237;
			public const int textPrompt_2 = 2131165238;
			public const int textPrompt_3 = 2131165239;
			public const int textViewSubtitleFilesNoHistory = 2131165184;
			public const int textview_actor = 2131165232;
			public const int textview_content = 2131165230;
			public const int textview_effect = 2131165233;
			public const int textview_style = 2131165231;
			public const int timingText = 2131165264;
			public const int titleText = 2131165260;
			public const int translationText = 2131165262;
			public const int updateDetailsText = 2131165267;
			public const int updatedByText = 2131165266;
			public const int videoBoundsToggle = 2131165301;
			public const int wrapStyle = 2131165271;
			public const int yCbCrMatrix = 2131165270;
		}

		public partial class Integer
		{
			public const int exo_media_button_opacity_percentage_disabled = 2130968577;
			public const int exo_media_button_opacity_percentage_enabled = 2130968576;
		}

		public partial class Layout
		{
			public const int activity_main = 2130903040;
			public const int activity_main_licensed = 2130903041;
			public const int activityAttachmentsEditor = 2130903042;
			public const int activityStylesEditor = 2130903043;
			public const int EditorListLayout = 2130903044;
			public const int EditorListLayoutNoAds = 2130903045;
			public const int listview_cell_layout = 2130903046;
			public const int promptNumberPairs = 2130903047;
			public const int promptText = 2130903048;
			public const int promptTextThreeInput = 2130903049;
			public const int StringEntryDialog = 2130903050;
			public const int subtitle_line_layout = 2130903051;
			public const int subtitle_properties_layout = 2130903052;
		}

		public partial class Menu
		{
			public const int activity_main_licensed_menu = 2131099648;
			public const int activity_main_menu = 2131099649;
			public const int AttachmentsEditorMenu = 2131099650;
			public const int line_item_long_pressed_menu = 2131099651;
			public const int StyleEditorMenu = 2131099652;
			public const int subtitle_editor_menu = 2131099653;
		}

		public partial class Mipmap
		{
			public const int ic_launcher = 2130837504;
		}

		public partial class String
		{
			public const int HintSetFilePickerPathCancel = 2131034115;
			public const int HintSetFilePickerPathSave = 2131034114;
			public const int app_name = 2131034112;
			public const int dialogCancel = 2131034117;
			public const int dialogOk = 2131034116;
			public const int message_cancel = 2131034119;
			public const int message_ok = 2131034118;
			public const int no_history = 2131034113;
		}
	}
}
