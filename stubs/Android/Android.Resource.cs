// Stand-in for the Android host's framework resources (android.R): the ids, drawables, attributes and styles the app names.
namespace Android
{
    public sealed class Resource
    {
        private Resource() { }

        public sealed class Id
        {
            private Id() { }
            public const int Content = 16908290;
            public const int Home = 16908332;
        }

        public sealed class Drawable
        {
            private Drawable() { }
            public const int ButtonMinus = 17301514;
            public const int ButtonPlus = 17301515;
            public const int IcMediaPause = 17301539;
            public const int IcMediaPlay = 17301540;
            public const int IcMenuCloseClearCancel = 17301560;
            public const int IcMenuDelete = 17301564;
            public const int IcMenuInfoDetails = 17301569;
            public const int IcMenuMore = 17301575;
            public const int ProgressHorizontal = 17301612;
        }

        public sealed class Attribute
        {
            private Attribute() { }
            public const int ProgressBarStyleHorizontal = 16842872;
        }
    }
}
