/*
 * A page that MvvmCross presents as one tab of the tabbed page, inside its own navigation page,
 * with the "tab_events" icon.
 */
using MvvmCross.Forms.Presenters.Attributes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Selsavia.Views.Pages.Tabs
{   
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [MvxTabbedPagePresentation(TabbedPosition.Tab, WrapInNavigationPage = true, Icon = "tab_events")]
    public partial class EventTabPage : BasePage
    {
        public EventTabPage ()
        {
            // Builds the page from its compiled XAML; named XAML elements stay null until this
            // call.
            InitializeComponent ();
        }
    }
}
