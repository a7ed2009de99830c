using MvvmCross.Forms.Presenters.Attributes;
using Xamarin.Forms;

namespace Selsavia.Views.Pages.Tabs
{
    [MvvmCross.Forms.Presenters.Attributes.MvxTabbedPagePresentation(TabbedPosition.Tab, WrapInNavigationPage = true, Icon = "tab_events")]
    public partial class CommunityGroupVideoWallPage : BasePage
    {
    }

}
