/*
 * Edit-profile page that shows or closes one loading popup when loading messages arrive, and
 * validates each entry field when it loses focus. First name and surname validate straight away.
 * Username and email first ask the view model whether the value already exists, then pass that
 * answer to Validate.
 */
using System;
using Selsavia.Core.Messages;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Forms.Views;
using MvvmCross.Plugin.Messenger;
using Selsavia.Views.Popups;
using Xamarin.Forms;

namespace Selsavia.Views.Pages.Tabs.Profile
{
    public partial class EditProfilePage : BasePage
    {
        readonly MvxSubscriptionToken _loadingMessageToken;
        LoadingPopup _lp = new LoadingPopup(); 

        public EditProfilePage() : base()
        {
            InitializeComponent();
            var messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
            // The token is kept in a field because the messenger can drop a subscription once
            // nothing holds its token. Delivery is marshalled to the main thread because the
            // handler changes the page's visual tree.
            _loadingMessageToken = messenger.SubscribeOnMainThread<LoadingPopupMessage>(ShowHideLoading);

            _firstName.BaseEntry.Unfocused += _firstName_Unfocused;
            _surname.BaseEntry.Unfocused += _surname_Unfocused;
            _username.BaseEntry.Unfocused += _username_Unfocused;
            _email.BaseEntry.Unfocused += _email_Unfocused;
        }
         

        /// <summary>
        /// The same _lp instance is reused for every show and close.
        /// </summary>
        private void ShowHideLoading(LoadingPopupMessage m)
        {
            if (m.ShowIt)
            {
                MainGrid.Children.Add(_lp);

                _lp.Show();
            }
            else
            {
                _lp.Close();
            }
        }

        private void _firstName_Unfocused(object sender, FocusEventArgs e)
        {
            // Passes an empty string and false, so the check does not depend on any existence
            // lookup.
            _firstName.Validate("", false);
        }
        private void _surname_Unfocused(object sender, FocusEventArgs e)
        {
            _surname.Validate("", false);
        }
        private async void _username_Unfocused(object sender, FocusEventArgs e)
        {
            // The lookup is awaited, so Validate sees the view model's current answer for the
            // entered username.
            var userExists = await (BindingContext.DataContext as Selsavia.Core.ViewModels.Pages.EditProfileViewModel).CheckIfUserExists();
            _username.Validate(null, userExists);
        }
        private async void _email_Unfocused(object sender, FocusEventArgs e)
        {
            var emailExists = await (BindingContext.DataContext as Selsavia.Core.ViewModels.Pages.EditProfileViewModel).CheckIfEmailExists();
            _email.Validate(null, emailExists);
        }
    }
}
