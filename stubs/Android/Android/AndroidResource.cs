// Stand-in for Android's own resources (android.R) that the app uses: two built-in layouts, their ids, two colours.
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Android
{
    public partial class Resource
    {
        public static class Layout
        {
            public const int SimpleListItem1 = 0x01090003;
            public const int SimpleListItem2 = 0x01090004;
            public const int SimpleSpinnerDropDownItem = 0x01090009;

            internal static View Build(Context context, int id)
            {
                switch (id)
                {
                    case SimpleListItem2:
                        var twoLines = new LinearLayout(context);
                        twoLines.AddView(new TextView(context) { Id = Id.Text1 });
                        twoLines.AddView(new TextView(context) { Id = Id.Text2 });
                        return twoLines;
                    case SimpleListItem1:
                    case SimpleSpinnerDropDownItem:
                        return new TextView(context) { Id = Id.Text1 };
                }
                return null;
            }
        }

        public static class Id
        {
            public const int Text1 = 0x01020014;
            public const int Text2 = 0x01020015;
        }

        public static class Color
        {
            public const int SecondaryTextDark = 0x01060001;
            public const int Transparent = 0x0106000d;

            internal static int Value(int id) => id == SecondaryTextDark ? unchecked((int)0xFFBEBEBE) : 0;
        }
    }

    public static class Manifest
    {
        public static class Permission
        {
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        /// <summary>
        /// Any id but SecondaryTextDark gives 0 here, which matches Transparent; the real
        /// ContextCompat.GetColor reads the colour resource and throws Resources.NotFoundException
        /// for an id that does not exist.
        /// </summary>
        public static int GetColor(Context context, int id) => Android.Resource.Color.Value(id);
    }
}
