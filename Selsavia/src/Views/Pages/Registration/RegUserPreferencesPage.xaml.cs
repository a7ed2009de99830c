/*
 * Code-behind for a six-field registration form. Pressing return in a field scrolls to the next
 * one, and focuses it on iOS. Each field validates when its inner entry loses focus. A loading
 * popup is shown or hidden in answer to messenger messages. The constructor wires the return
 * commands, the unfocus handlers and the subscription, and the username check first awaits a
 * lookup on the view model.
 */
using Selsavia.Core.Messages;
using Selsavia.Core.ViewModels.Pages;
using Selsavia.Core.ViewModels.Pages.Registration;
using Selsavia.Views.Popups;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Plugin.Messenger;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Selsavia.Views.Pages.Registration
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegUserPreferencesPage : BasePage
    {
        /// <summary>
        /// Holding the token in a field ties the messenger subscription to the page; MvvmCross
        /// subscriptions are weak by default, so an unreferenced token would let the loading
        /// messages stop arriving.
        /// </summary>
        private readonly MvxSubscriptionToken _loadingMessageToken;

        protected override void Back(object sender, EventArgs e)
        {
            // If the binding context's DataContext is not a BaseViewModel, Back does nothing.
            var viewModel = BindingContext.DataContext as BaseViewModel;
            if (viewModel != null)
            {
                viewModel.CloseCommand.Execute();
            }
        }

        private LoadingPopup _lp = new LoadingPopup();
        public RegUserPreferencesPage()
        {
            InitializeComponent();

            // Each field's return moves to the next field in order; the confirmation field's
            // return calls FocusFinished, which is empty, so the chain ends there.
            _firstName.ReturnCommand = new MvvmCross.Commands.MvxCommand(FocusSurname);
            _surname.ReturnCommand = new MvvmCross.Commands.MvxCommand(FocusUsername);
            _username.ReturnCommand = new MvvmCross.Commands.MvxCommand(FocusEmail);
            _email.ReturnCommand = new MvvmCross.Commands.MvxCommand(FocusPassword);
            _password.ReturnCommand = new MvvmCross.Commands.MvxCommand(FocusPasswordConfirmation);
            _passwordConfirmation.ReturnCommand = new MvvmCross.Commands.MvxCommand(FocusFinished);

            // Validation runs only when the entry loses focus, not on each keystroke.
            _firstName.BaseEntry.Unfocused += _firstName_Unfocused;
            _surname.BaseEntry.Unfocused += _surname_Unfocused;
            _username.BaseEntry.Unfocused += _username_Unfocused;
            _email.BaseEntry.Unfocused += _email_Unfocused;
            _password.BaseEntry.Unfocused += _password_Unfocused;
            _passwordConfirmation.BaseEntry.Unfocused += _passwordConf_Unfocused;

            var messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
            _loadingMessageToken = messenger.SubscribeOnMainThread<LoadingPopupMessage>(ShowHideLoading);

        }

        private void _firstName_Unfocused(object sender, FocusEventArgs e)
        {
            // The other fields pass an empty string and false here. Only the confirmation passes
            // another field's text, and only the username passes a lookup result.
            _firstName.Validate("", false);
        }

        private void _surname_Unfocused(object sender, FocusEventArgs e)
        {
            _surname.Validate("", false);
        }

        private async void _username_Unfocused(object sender, FocusEventArgs e)
        {
            // The lookup is awaited before validating, so the username's result appears only after
            // the check finishes. The result goes in as the second argument, with null as the
            // first.
            var userExist = await (BindingContext.DataContext as RegUserPreferencesViewModel).CheckIfUserExists();
            _username.Validate(null, userExist);
        }

        private void _email_Unfocused(object sender, FocusEventArgs e)
        {
            _email.Validate("", false);
        }

        private void _password_Unfocused(object sender, FocusEventArgs e)
        {
            _password.Validate("", false);
        }

        private  void _passwordConf_Unfocused(object sender, FocusEventArgs e)
        {
            // The confirmation is checked against the password text at the moment it loses focus.
            // Editing the password later does not recheck the confirmation until it loses focus
            // again.
            _passwordConfirmation.Validate(_password.BaseEntry.Text, false);
        }

        private void FocusSurname()
        {
            // Focus is set from code only on iOS; other platforms only scroll. ScrollToAsync is
            // not awaited, so the method returns while the scroll is still animating.
            if (Device.RuntimePlatform == Device.iOS)
            {
                _surname.Focus();
            }

            ScrollView.ScrollToAsync(0d, _surname.Y, true);
        }

        private void FocusUsername()
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                _username.Focus();
            }

            ScrollView.ScrollToAsync(0d, _username.Y, true);
        }

        private void FocusEmail()
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                _email.Focus();
            }

            ScrollView.ScrollToAsync(0d, _email.Y, true);
        }

        private void FocusPassword()
        {
            // Any exception from focusing or scrolling to the password field is caught and
            // ignored.
            try
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    _password.Focus();
                }

                ScrollView.ScrollToAsync(0d, _password.Y, true);
            }
            catch (Exception)
            { }
        }

        private void FocusPasswordConfirmation()
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                _passwordConfirmation.Focus();
            }

            ScrollView.ScrollToAsync(0d, _passwordConfirmation.Y, true);
        }

        private void FocusFinished()
        { }

        /// <summary>
        /// One popup instance is reused for every message. Hiding closes it, and its Close takes
        /// it out of MainGrid.
        /// </summary>
        private void ShowHideLoading(LoadingPopupMessage m)
        {
            if (m.ShowIt)
            {
                // The popup is added to MainGrid before Show is called, so it is part of the
                // layout when it appears.
                MainGrid.Children.Add(_lp);
                _lp.Show();
            }
            else
            {
                _lp.Close();
            }
        }      
    }
}
