/*
 * Code-behind for the group-creation page. It listens on the main thread for messenger messages
 * from the view model and responds by showing or hiding a loading overlay, showing a two-choice
 * photo popup, closing the page, or swapping itself for the add-members page once a group has been
 * created. Popups are added to MainGrid before they are shown. Image download events set the view
 * model's shared loading flag.
 */
using Selsavia.Core;
using Selsavia.Core.Interfaces;
using Selsavia.Core.Messages;
using Selsavia.Core.ViewModels;
using Selsavia.Core.ViewModels.Pages;
using Selsavia.Views.Popups;
using FFImageLoading.Forms;
using Microsoft.AppCenter.Analytics;
using MvvmCross;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using System;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;

namespace Selsavia.Views.Pages.Tabs.Profile
{
    public partial class CommunityGroupCreatePage : BasePage
    {
        /// <summary>
        /// Each token is kept in a field because an MvvmCross messenger subscription lasts only
        /// while its token is still referenced.
        /// </summary>
        readonly MvxSubscriptionToken _photoMessageToken;
        readonly MvxSubscriptionToken _loadingMessageToken;
        readonly MvxSubscriptionToken _closeMessageToken;
        readonly MvxSubscriptionToken _groupCreatedMessageToken;
        IMvxMessenger _messenger;

        /// <summary>
        /// A single overlay instance is reused by every show and hide message.
        /// </summary>
        readonly LoadingPopup _lp = new LoadingPopup();

        public CommunityGroupCreatePage()
        {
            InitializeComponent();

            _messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
            _photoMessageToken = _messenger.SubscribeOnMainThread<TwoChoicePopupMessage>(ShowPhotoMessage);
            _loadingMessageToken = _messenger.SubscribeOnMainThread<LoadingPopupMessage>(ShowHideLoading);
            _closeMessageToken = _messenger.SubscribeOnMainThread<CloseMessage>(OnCloseMessage);
            _groupCreatedMessageToken = _messenger.SubscribeOnMainThread<GroupCreatedMessage>(OnGroupCreatedMessage);

            _groupNameEntry.BaseEntry.Unfocused += GroupName_Unfocused;
        }

        void ShowHideLoading(LoadingPopupMessage m)
        {
            if (m.ShowIt)
            {
                MainGrid.Children.Add(_lp);
                _lp.Show();
            }
            else
                _lp.Close();
        }

        void GroupName_Unfocused(object sender, FocusEventArgs e)
        {
            _groupNameEntry.Validate();
        }

        void ShowPhotoMessage(TwoChoicePopupMessage msg)
        {
            // The messenger is shared with other pages, so photo-choice messages from any other
            // context are ignored.
            if (msg.Context != MessageContext.GroupCreate)
                return;

            // This keeps a second popup from stacking on top of one that is already in MainGrid.
            // The check matches the exact TwoChoicePopup type only.
            if (!MainGrid.Children.Any(item => item.GetType() == typeof(TwoChoicePopup)))
            {
                var popup = new TwoChoicePopup
                {
                    BindingContext = msg.ViewModel
                };

                MainGrid.Children.Add(popup);
                popup.Show();
            }
        }

        void OnGroupCreatedMessage(GroupCreatedMessage obj)
        {
            var navigationController = Mvx.IoCProvider.Resolve<INavigationController>();
            var navigationService = Mvx.IoCProvider.Resolve<IMvxNavigationService>();
            var cloudService = Mvx.IoCProvider.Resolve<ICloudService>();
            var messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
            var logProvider = Mvx.IoCProvider.Resolve<IMvxLogProvider>();
            var languageConverter = Mvx.IoCProvider.Resolve<ILanguageConverter>();

            // The view models are built by hand from IoC services. The created group is wrapped
            // first, and then its CommunityGroup is passed on to the add-members view model.
            var communityGroupVm = new CommunityGroupViewModel(obj.CommunityGroup, cloudService, languageConverter);

            var vm = new CommunityGroupAddMembersViewModel(communityGroupVm.CommunityGroup, languageConverter, cloudService,
                                                           navigationController, logProvider, navigationService, messenger);

            var _communityGroupAddMembersPage = new CommunityGroupAddMembersPage
            {
                BindingContext = new MvvmCross.Binding.BindingContext.MvxBindingContext(vm)
            };

            // The new page is pushed and this page is then removed from the stack, so going back
            // from add-members skips the creation page. PushAsync is not awaited before
            // RemovePage.
            Device.BeginInvokeOnMainThread(() =>
            {
                Navigation.PushAsync(_communityGroupAddMembersPage);
                Navigation.RemovePage(this);
            });
        }

        void OnCloseMessage(CloseMessage obj)
        {
            // Only close messages whose sender is exactly a CommunityGroupCreateViewModel close
            // this page.
            if (obj.Sender.GetType() == typeof(CommunityGroupCreateViewModel))
                Back(null, null);
        }

        protected override async void Back(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        void CachedImage_DownloadStarted(object sender, FFImageLoading.Forms.CachedImageEvents.DownloadStartedEventArgs e)
        {
            // This sets the loading flag on the static Instance, not on the page's BindingContext.
            CommunityGroupCreateViewModel.Instance.IsLoading = true;
        }

        void CachedImage_Finish(object sender, FFImageLoading.Forms.CachedImageEvents.FinishEventArgs e)
        {
            CommunityGroupCreateViewModel.Instance.IsLoading = false;
        }
    }
}
