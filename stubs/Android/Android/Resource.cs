// Stand-in of Android's own resources (android.R) that the app names, with their Android values.
namespace Android
{
    public sealed class Resource
    {
        public sealed class Id
        {
            public const int Content = 0x01020002;
        }

        public sealed class Layout
        {
            public const int SimpleSpinnerDropDownItem = 0x01090009;
        }

        public sealed class Color
        {
            public const int Transparent = 0x0106000d;
        }
    }
}
