// The app's resource ids, in the form aapt gives them, for the resources under Resources/.
namespace Education.Droid
{
    public partial class Resource
    {
        public partial class Drawable
        {
            public const int ic_notification = 0x7f020000;
            public const int ic_notification_old = 0x7f020001;
        }

        public partial class Layout
        {
            public const int toolbar = 0x7f030000;
        }

        public partial class Mipmap
        {
            public const int ic_launcher = 0x7f040000;
            public const int ic_round_launcher = 0x7f040001;
        }

        public partial class String
        {
            public const int google_app_id = 0x7f050000;
        }

        public partial class Style
        {
            public const int MainTheme = 0x7f060000;
            public const int TOCStyleLarge = 0x7f060001;
            public const int TOCStyleSmall = 0x7f060002;
            public const int TOCStyleStandard = 0x7f060003;
            public const int TOCStyleVeryLarge = 0x7f060004;
            public const int TOCStyleVerySmall = 0x7f060005;
        }
    }
}
