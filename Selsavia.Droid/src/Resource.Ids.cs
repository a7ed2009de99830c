namespace Selsavia.Droid
{
    /// <summary>
    /// The layout and drawable ids the code reads, in the numbering of the generated designer.
    /// </summary>
    public partial class Resource
    {
        public partial class Drawable
        {
            public const int icon = 2131165312;
            public const int logo = 2131165313;
        }

        public partial class Layout
        {
            public const int SplashScreen = 2131427370;
            public const int Tabbar = 2131427371;
            public const int Toolbar = 2131427372;
        }
    }
}
