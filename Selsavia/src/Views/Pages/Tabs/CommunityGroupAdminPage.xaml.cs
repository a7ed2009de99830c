/*
 * Hosts the community group admin tab and drives its overlays from messenger traffic. The
 * constructor subscribes on the main thread to photo-choice, group-join, loading, close and error
 * messages. Popup requests for this page's context get a new popup bound to the message's view
 * model and laid over MainGrid. Close messages pop the page through Back, and error messages set a
 * flag on the shared admin view model.
 */
using System;
using System.Linq;
using Selsavia.Core.Messages;
using Selsavia.Core.Models;
using Selsavia.Core.ViewModels.Pages;
using Selsavia.Views.Popups;
using MvvmCross;
using MvvmCross.Plugin.Messenger;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Selsavia.Views.Pages.Tabs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CommunityGroupAdminPage : BasePage
    {
        /// <summary>
        /// Tokens are kept in fields because MvvmCross drops a subscription once its token is no
        /// longer referenced.
        /// </summary>
        private readonly MvxSubscriptionToken _photoMessageToken;
        private readonly MvxSubscriptionToken _groupJoinMessageToken;
        private readonly MvxSubscriptionToken _loadingMessageToken;
        private readonly MvxSubscriptionToken _closeMessageToken;
        private readonly MvxSubscriptionToken _showErrorMessageToken;
        private IMvxMessenger _messenger;
        /// <summary>
        /// One loading popup instance is reused for every show and hide request.
        /// </summary>
        private LoadingPopup _lp = new LoadingPopup();

        public CommunityGroupAdminPage()
        {
            InitializeComponent();

            _messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();

            _photoMessageToken = _messenger.SubscribeOnMainThread<TwoChoicePopupMessage>(ShowPhotoMessage);
            _groupJoinMessageToken = _messenger.SubscribeOnMainThread<CommunityGroupJoinPopupMessage>(ShowGroupJoinMessage);
            _loadingMessageToken = _messenger.SubscribeOnMainThread<LoadingPopupMessage>(ShowHideLoading);
            _closeMessageToken = _messenger.SubscribeOnMainThread<CloseMessage>(OnCloseMessage);
            _showErrorMessageToken = _messenger.SubscribeOnMainThread<ErrorMessage>(OnErrorMessage);
        }

        private void ShowHideLoading(LoadingPopupMessage m)
        {
            if (m.ShowIt)
            {
                MainGrid.Children.Add(_lp);
                _lp.Show();
            }
            else
            {
                // Closing hides the popup but does not remove it from MainGrid's children.
                _lp.Close();
            }
        }

        private void ShowGroupJoinMessage(CommunityGroupJoinPopupMessage msg)
        {
            // Messages tagged with another context are ignored, so only requests meant for this
            // page open a popup here.
            if (msg.Context != MessageContext.CommunityGroupAdminPage)
                return;

            // Only open the popup if the same one isn't already open
            if (!MainGrid.Children.Any(item => item.GetType() == typeof(CommunityGroupJoinPopup)))
            {
                var view = new CommunityGroupJoinPopup();
                // The popup binds to the view model carried in the message, not to this page's.
                view.BindingContext = msg.ViewModel;

                MainGrid.Children.Add(view);
                view.Show(); // show after add
            }
        }

        private void ShowPhotoMessage(TwoChoicePopupMessage msg)
        {
            if (msg.Context != MessageContext.CommunityGroupAdminPage)
                return;

            // Only open the popup if the same one isn't already open
            if (!MainGrid.Children.Any(item => item.GetType() == typeof(TwoChoicePopup)))
            {
                var view = new TwoChoicePopup();
                view.BindingContext = msg.ViewModel;

                MainGrid.Children.Add(view);
                view.Show(); // show after add
            }
        }

        void OnErrorMessage(ErrorMessage obj)
        {
            // ShowError is copied straight into the shared view model's ThereIsAnError flag.
            if (obj.ShowError)
                CommunityGroupAdminViewModel.Instance.ThereIsAnError = true;
            else
                CommunityGroupAdminViewModel.Instance.ThereIsAnError = false;
        }

        private void OnCloseMessage(CloseMessage obj)
        {
            // The type test is exact, so a subclass sender does not close the page, while
            // CloseAllTabNavigatedPages closes it whatever the sender.
            if (obj.Sender.GetType() == typeof(CommunityGroupAdminViewModel) || obj.CloseAllTabNavigatedPages)
            {
                Back(this, null);
            }
        }

        /// <summary>
        /// Pops this page off the navigation stack; OnCloseMessage calls it with null event args,
        /// which go unused.
        /// </summary>
        protected override async void Back(object sender, EventArgs e)
        {
            // Let's close the page
            await Navigation.PopAsync();
        }
    }
}
