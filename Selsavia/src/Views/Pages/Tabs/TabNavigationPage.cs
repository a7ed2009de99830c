/*
 * Wraps a page in a navigation stack whose own navigation bar and back button are hidden.
 */
using Xamarin.Forms;

namespace Selsavia.Views.Pages.Tabs
{
    public class TabNavigationPage : NavigationPage
    {
        public TabNavigationPage( Page content) : base(content)
        {
            // These flags target the wrapper itself, not the content page passed in.
            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this,false);
        }
    }
}
