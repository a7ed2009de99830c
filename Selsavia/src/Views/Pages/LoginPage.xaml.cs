/*
 * Login page code-behind that hides the navigation bar, shows a popup when a registration message
 * arrives, and drives scrolling. Focusing an entry centres it in the scroll view, and losing focus
 * scrolls back to the top. The Scroll override clamps the offset at both ends. In between, it
 * slides the top bar and back button up and fades the top bar as the page scrolls.
 */
using Selsavia.Enums;
using Selsavia.Helpers;
using Selsavia.Views.Popups;
using MvvmCross;
using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.Forms.Views;
using MvvmCross.Plugin.Messenger;
using Xamarin.Essentials;
using Xamarin.Forms;
using Selsavia.Core.Messages;
using Xamarin.Forms.Xaml;

namespace Selsavia.Views.Pages
{
    public partial class LoginPage : BasePage
    {
        readonly MvxSubscriptionToken _regMessageToken;
        public LoginPage()
        {
            NavigationPage.SetHasNavigationBar(this, false);

            InitializeComponent();

            IMvxMessenger messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
            // The token is kept in a field because the messenger subscription only lasts while its
            // token is referenced.
            _regMessageToken = messenger.SubscribeOnMainThread<BooleanChoosePopupMessage>(ShowRegMessage);

            _usernameField.BaseEntry.Focused += Username_Focused;
            _passwordField.BaseEntry.Focused += Password_Focused;

            _usernameField.BaseEntry.Unfocused += BaseEntry_Unfocused;
            _passwordField.BaseEntry.Unfocused += BaseEntry_Unfocused;
        }

        private void Username_Focused(object sender, FocusEventArgs e)
        {
            //Scroll down when a field is focused
            ScrollView.ScrollToAsync(_usernameField, ScrollToPosition.Center, true);
        }

        private void Password_Focused(object sender, FocusEventArgs e)
        {
            //Scroll down when a field is focused
            ScrollView.ScrollToAsync(_passwordField, ScrollToPosition.Center, true);
        }

        private void BaseEntry_Unfocused(object sender, FocusEventArgs e)
        {
            //Scroll up when a field is unfocused
            ScrollView.ScrollToAsync(0, 0, true);
        }

        protected override void Scroll(object sender, ScrolledEventArgs e)
        {
            //If we are at the top of the page
            if (e.ScrollY < 0 || MaxScroll <= 0)
            {
                // A negative offset or no scroll room resets the bar to full opacity and snaps
                // back to the top.
                TopBar.Opacity = 1;
                ScrollView.ScrollToAsync(0, 0, false);
                return;
            }

            // Furthest allowed offset, e.g. TopBar 100, MainFrame 600, ScrollView 500 gives 80 +
            // 600 - 500 = 180.
            double scrollDelta = ((TopBar.Height - 20) + MainFrame.Height) - ScrollView.Height;
            //If we are at the botom of the page
            if (e.ScrollY > scrollDelta && !_usernameField.BaseEntry.IsFocused && !_passwordField.BaseEntry.IsFocused)
            {
                // Clamping is skipped while either entry is focused, so focus scrolling can move
                // past this limit; when content fits (delta 0 or less) the page snaps to the top.
                if (scrollDelta > 0)
                {
                    ScrollView.ScrollToAsync(0, ((TopBar.Height - 20) + MainFrame.Height) - ScrollView.Height, false);
                }
                else
                {
                    ScrollView.ScrollToAsync(0, 0, false);
                }

                return;
            }

            ShadeView.HeightRequest = TopBar.Height;

            double max = TopBar.Height;
            double val = MathHelper.ReMap(e.ScrollY, 0, max, 1, 0); //Prepare value for slide
            // At val 1 there is no shift; at val 0 the bar moves up by half its height, e.g. max
            // 100 and val 0.4 gives -30.
            TopBar.TranslationY = ((val - 1) * 0.5) * max; //Slide up
            BackButton.TranslationY = ((val - 1) * 0.5) * max; //Slide up
            // Raising ScrollView first and BackButton second keeps the back button above the
            // scrolled content.
            MainGrid.RaiseChild(ScrollView);
            MainGrid.RaiseChild(BackButton);

            // For example, val 0.4 gives 0.65; any val of 0.75 or more is capped to 1.
            double opacity = 0.25 + val;

            if (opacity > 1)
            {
                opacity = 1;
            }

            TopBar.Opacity = opacity;
        }

        private void ShowRegMessage(BooleanChoosePopupMessage msg)
        {
            // Every BooleanChoosePopupMessage reaches this handler, so only the registration
            // context is acted on.
            if (msg.Context != MessageContext.RegistrationMessage)
            {
                return;
            }

            BooleanChoosePopup popup = new BooleanChoosePopup()
            {
                BindingContext = msg.ViewModel
            };

            MainGrid.Children.Add(popup);

            popup.Show();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
        }
    }
}
