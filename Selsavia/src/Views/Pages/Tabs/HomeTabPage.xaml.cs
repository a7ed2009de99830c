/*
 * Sets the page's layout direction from a stored preference, shows a yes/no popup when the
 * messenger asks, loads the view model's verse HTML into a web view and shrinks the countdown
 * block to fit the screen. The constructor subscribes to messages and wires the events. A
 * binding-context change then hooks the view model's property changes, which reload the HTML and
 * set MaxScroll. Size changes reach SetCountdownScale from two places, and resizeDone stops any
 * further scaling once it has run.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Selsavia.Core.Interfaces;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.ViewModels;
using Selsavia.Core.ViewModels.Pages.Tabs;
using Selsavia.Views.Popups;
using MvvmCross.Forms.Presenters.Attributes;
using Xamarin.Forms;
using Selsavia.Core.Messages;
using Selsavia.Interfaces;
using MvvmCross.Plugin.Messenger;

namespace Selsavia.Views.Pages.Tabs
{
    [MvxTabbedPagePresentation(TabbedPosition.Root, WrapInNavigationPage = true, Icon = "tab_passage")]
    public partial class HomeTabPage : BasePage
    {
        /// <summary>
        /// MvvmCross holds the subscription only as long as this token is referenced, so keeping it
        /// in a field keeps ShowRegMessage receiving messages.
        /// </summary>
        MvxSubscriptionToken _regMessageToken;
        /// <summary>
        /// Set only after the countdown has actually been scaled down. While the block still fits,
        /// it stays false, so later size changes check again.
        /// </summary>
        bool resizeDone;

        /// <summary>
        /// Null when the data context is missing or is not a HomeTabViewModel.
        /// </summary>
        HomeTabViewModel Vm => BindingContext.DataContext as HomeTabViewModel;

        public HomeTabPage()
        {
            var messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
            _regMessageToken = messenger.SubscribeOnMainThread<BooleanChoosePopupMessage>(ShowRegMessage);
            var props = Mvx.IoCProvider.Resolve<ILocalPropertiesService>();
            // An empty stored value falls back to the device direction, and any stored value other
            // than "RTL" means left to right.
            if (string.IsNullOrEmpty(props.GetFlowDirection()))
            {
                FlowDirection = Device.FlowDirection;
            }
            else
            {
                if (props.GetFlowDirection() == "RTL")
                {
                    FlowDirection = FlowDirection.RightToLeft;
                }
                else
                {
                    FlowDirection = FlowDirection.LeftToRight;
                }
            }
            try
            {
                InitializeComponent();
            }
            catch (Exception)
            {
            }

            BindingContextChanged += OnDataContextChanged;
            _gotoProfileButton.Clicked += GotoProfile;
            _countDownContainer.SizeChanged += CountdownTimerSizeChanged;
        }

        void ShowRegMessage(BooleanChoosePopupMessage msg)
        {
            if (msg.Context != MessageContext.HomePage)
                return;
            
            // Only one popup at a time: a request that arrives while one is already in MainGrid is
            // ignored.
            var isPopupOpen = MainGrid.Children.Any(item => item.GetType() == typeof(BooleanChoosePopup));

            if (isPopupOpen) return;
            
            var popup = new BooleanChoosePopup();
            popup.BindingContext = msg.ViewModel;
            MainGrid.Children.Add(popup);
            popup.Show();
        }
        
        protected override void OnDisappearing()
        {
            // Closes any open popup when the page leaves the screen.
            var popup = MainGrid.Children.FirstOrDefault(item => item.GetType() == typeof(BooleanChoosePopup));
            if (popup != null)
                (popup as BooleanChoosePopup).Close(this, null);
            base.OnDisappearing();
        }

        void CountdownTimerSizeChanged(object sender, EventArgs e)
        {
            // Waits for a real, non-zero height, because SetCountdownScale divides by it.
            if (resizeDone == false && _countDownContainer.Height > 0)
                SetCountdownScale();

        }

        void GotoProfile(object sender, EventArgs e)
        {
            HomePage.Instance.GoToProfile();
        }

        void OnDataContextChanged(object sender, EventArgs e)
        {
            if (BindingContext.DataContext != null)
            {
                _webView.SetHTML(Vm.Verses);
                ((INotifyPropertyChanged)DataContext).PropertyChanged += OnVmPropertyChanged;
            }
        }

        async void OnVmPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Vm.Verses))
            {
                // The scroll is not awaited, so the new HTML is set straight away.
                _ = ScrollView.ScrollToAsync(0, 0, false);
                _webView.SetHTML(Vm.Verses);
            }

            if (Vm != null)
            {
                if (Vm.ShowWebView)
                {
                    var topbarHeight = TopBar.HeightRequest;
                    // On iOS the value is raised to at least the status bar height plus 50. For
                    // example, a 20 status bar and a 60 top bar give a MaxScroll of 70.
                    if (Device.RuntimePlatform == "iOS")
                    {
                        int statusBarHeight = Mvx.IoCProvider.Resolve<IDeviceSizes>().StatusBarHeight;
                        if ((topbarHeight) < (statusBarHeight + 50))
                            topbarHeight = statusBarHeight + 50;
                    }

                    MaxScroll = topbarHeight;
                }
                else
                {
                    await ScrollView.ScrollToAsync(0, 0, false);
                    MaxScroll = 0;
                }
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            if (resizeDone == false && _countDownContainer.Height > 0)
                SetCountdownScale();
        }

        async void SetCountdownScale()
        {
            // For example, a 700 page and a 100 top bar give maxHeight 530. A 800 container then
            // scales to 0.6625 and loses 270 of height.
            var maxHeight = Xamarin.Forms.Application.Current.MainPage.Height - TopBar.Height - 70;
            var neededHeight = _countDownContainer.Height;
            if (maxHeight > neededHeight)
            {
                return;
            }

            _countDownContainer.Scale = maxHeight / neededHeight;
            var lostHeight = neededHeight - (neededHeight * (maxHeight / neededHeight));
            // Scaling is centred by default, so half the lost height is left empty above the
            // block. Shifting up by that half plus 5 (here -140) closes the gap.
            _countDownContainer.TranslationY = -((lostHeight / 2) + 5);
            await ScrollView.ScrollToAsync(0, 0, false);
            ShadeView.HeightRequest = TopBar.Height;
            MaxScroll = 0;
            resizeDone = true;
        }
    }
}
