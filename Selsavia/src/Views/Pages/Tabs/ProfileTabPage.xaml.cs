/*
 * Profile tab page that repositions the user name label on each of its property changes: centred
 * without padding when it shows the localized guest text, otherwise anchored low with 15 units of
 * top padding.
 */
using System;
using MvvmCross.Forms.Presenters.Attributes;
using Xamarin.Forms;


namespace Selsavia.Views.Pages.Tabs
{
    [MvxTabbedPagePresentation(TabbedPosition.Tab, WrapInNavigationPage = true, Icon = "tab_profile")]
    public partial class ProfileTabPage : BasePage
    {
        public ProfileTabPage()
        {
            InitializeComponent();

            _userFullName.PropertyChanged += _userFullName_PropertyChanged;
        }

        void _userFullName_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // A new converter is built on every call to fetch the localized "lblGuest" text for
            // this comparison.
            if (_userFullName.Text == new Converters.LanguageConverter().Convert("lblGuest"))
            {
                _userFullName.VerticalOptions = LayoutOptions.CenterAndExpand;
                _userFullNameLayout.Padding = new Thickness(0, 0, 0, 0);
            }
            else
            {
                _userFullName.VerticalOptions = LayoutOptions.EndAndExpand;
                _userFullNameLayout.Padding = new Thickness(0, 15, 0, 0);
            }
        }
    }
}
