/*
 * Provides the navigation page renderer whose Dispose only records that it ran. Repeated calls
 * return at once, and the base class's Dispose is not called.
 */
namespace Selsavia.Droid.Renderers
{
    using Android.Content;
    using Xamarin.Forms;
    using Xamarin.Forms.Platform.Android.AppCompat;

    public class TabNavigationPageRenderer : NavigationPageRenderer
    {
        private bool _disposed = false;
        public TabNavigationPageRenderer(Context context) : base(context)
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;
        }
    }
}
