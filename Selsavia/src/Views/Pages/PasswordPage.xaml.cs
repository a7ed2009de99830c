/*
 * Keeps the view model's Uri in step with the web view's URL and drives a collapsing top bar from
 * scroll position. Out-of-range scrolling snaps back; otherwise the bar and back button slide up
 * and fade.
 */
using System;
using System.ComponentModel;
using Selsavia.Core.ViewModels.Pages;
using Selsavia.Helpers;
using MvvmCross.Base;
using MvvmCross.Plugin.Messenger;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Selsavia.Views.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PasswordPage : BasePage
    {
        private readonly MvxSubscriptionToken _regMessageToken;

        /// <summary>
        /// Casting the binding context's data context throws if it is not a PasswordViewModel.
        /// </summary>
        private PasswordViewModel VM => (PasswordViewModel)BindingContext.DataContext;

        public PasswordPage()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();
            _webView.PropertyChanged += _webView_PropertyChanged;
        }

        private void _webView_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Source")
            {
                // Only a UrlWebViewSource is expected; any other source type makes this cast
                // throw.
                VM.Uri = ((UrlWebViewSource)_webView.Source).Url;
            }
        }

        protected override void Scroll(object sender, ScrolledEventArgs e)
        {
            if (e.ScrollY < 0 || MaxScroll <= 0)
            {
                TopBar.Opacity = 1;
                ScrollView.ScrollToAsync(0, 0, false);
                return;
            }
            // Largest allowed offset, e.g. TopBar 100, MainFrame 600, ScrollView 500 gives 100 -
            // 20 + 600 - 500 = 180.
            double max = TopBar.Height - 20 + MainFrame.Height - ScrollView.Height;
            if (e.ScrollY > max && !_webView.IsFocused && !_webView.IsFocused)
            {
                if (max > 0)
                {
                    ScrollView.ScrollToAsync(0, TopBar.Height - 20 + MainFrame.Height - ScrollView.Height, false);
                }
                else
                {
                    ScrollView.ScrollToAsync(0, 0, false);
                }
                return;
            }

            ShadeView.HeightRequest = TopBar.Height;
            var topBarMax = TopBar.Height;
            var progress = MathHelper.ReMap(e.ScrollY, 0, topBarMax, 1, 0);
            // Progress 1 leaves the bar in place; progress 0 lifts it by half its height.
            TopBar.TranslationY = (progress - 1) * 0.5 * topBarMax;
            BackButton.TranslationY = (progress - 1) * 0.5 * topBarMax;
            MainGrid.RaiseChild(ScrollView);
            MainGrid.RaiseChild(BackButton);

            // Adding 0.25 and capping at 1 keeps the bar at least 25% opaque.
            progress = 0.25 + progress;
            if (progress > 1) progress = 1;
            TopBar.Opacity = progress;
        }
    }
}
