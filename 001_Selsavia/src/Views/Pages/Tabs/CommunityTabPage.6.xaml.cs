using MvvmCross.Forms.Presenters.Attributes;

namespace Selsavia.Views.Pages.Tabs
{
    [MvxTabbedPagePresentation(TabbedPosition.Tab, WrapInNavigationPage = true, Icon = "tab_events")]
    public partial class CommunityTabPage : BasePage
    {
    }
}
