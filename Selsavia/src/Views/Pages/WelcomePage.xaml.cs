/*
 * Defines a welcome page that is not kept in navigation history, matches the device's text
 * direction, and hides the navigation bar before loading its XAML layout.
 */
using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.Forms.Views;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Selsavia.Views.Pages
{
    [MvxContentPagePresentation(NoHistory = true)]
    public partial class WelcomePage : MvxContentPage
    {
        public WelcomePage()
        {
            // Copies the device's flow direction so right-to-left locales mirror this page's
            // layout.
            FlowDirection = Device.FlowDirection;

            NavigationPage.SetHasNavigationBar(this, false);   
           
            InitializeComponent();
        }
    }
}
