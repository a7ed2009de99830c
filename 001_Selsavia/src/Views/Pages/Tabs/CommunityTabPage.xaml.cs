using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Selsavia.Core.Interfaces;
using Selsavia.Core.Interfaces.SyncRepositories;
using Selsavia.Core.Messages;
using Selsavia.Core.Models;
using Selsavia.Core.ViewModels;
using Selsavia.Core.ViewModels.Pages;
using Selsavia.Core.ViewModels.Pages.Tabs;
using Selsavia.Core.ViewModels.Popup;
using Selsavia.Helpers;
using Selsavia.Views.Pages.CommunityGroup;
using Selsavia.Views.Popups;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Commands;
using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Selsavia.Views.Pages.Tabs
{
    [MvxTabbedPagePresentation(TabbedPosition.Tab, Icon = "tab_events", WrapInNavigationPage = true)]
    public partial class CommunityTabPage : BasePage
    {
        private readonly MvxSubscriptionToken _regMessageToken;
        private readonly MvxSubscriptionToken _groupJoinMessageToken;
        private IMvxMessenger _messenger;
        private CommunityGroupViewModel _selectedGroup;

        public CommunityTabViewModel CommunityTabViewModel => ((IMvxDataConsumer)BindingContext)?.DataContext as CommunityTabViewModel;

        public CommunityTabPage()
        {
            var messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
            // The subscription token is kept in a field because the messenger holds subscriptions
            // weakly, and a discarded token would let the handler stop receiving messages.
            _regMessageToken = messenger.SubscribeOnMainThread<BooleanChoosePopupMessage>(ShowRegMessage);
            InitializeComponent();
            _communityGroupListView.ItemTapped += OnSelectCommunity;
            _alreadyMemberToast.PropertyChanged += _alreadyMemberToast_PropertyChanged;
            _groupDoesNotExistToast.PropertyChanged += _groupDoesNotExistToast_PropertyChanged;
        }


        /// <summary>
        /// The view model handler is attached whenever a CommunityTabViewModel is present after a
        /// binding change.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            if (CommunityTabViewModel != null)
                CommunityTabViewModel.PropertyChanged += Vm_PropertyChanged;

            base.OnBindingContextChanged();
        }

        private void Vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the change to visible scrolls the invited group into view; hiding the notice
            // does nothing.
            if (e.PropertyName == nameof(CommunityTabViewModel.AlreadyMemberToastVisible) && CommunityTabViewModel.AlreadyMemberToastVisible)
            {
                // First throws if no list entry matches the invitation's group id, so the
                // already-member notice assumes the invited group is present in CommunityGroups.
                var toScroll = CommunityTabViewModel.CommunityGroups.First(cg => cg.CommunityGroup?.Id == CommunityTabViewModel.InvitationCommunityGroup.CommunityGroup.Id);
                _communityGroupListView.ScrollTo(toScroll, ScrollToPosition.MakeVisible, true);
            }

        }
        private void _alreadyMemberToast_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Toasts animate in only when IsVisible turns true; hiding is driven by the timer in
            // ShowToast, not by IsVisible turning false.
            if (e.PropertyName == nameof(VisualElement.IsVisible))
            {
                if(_alreadyMemberToast.IsVisible)
                    ShowToast(_alreadyMemberToast);
            }
        }
        private void _groupDoesNotExistToast_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(VisualElement.IsVisible))
            {
                if (_groupDoesNotExistToast.IsVisible)
                    ShowToast(_groupDoesNotExistToast);
            }
        }

        private void ShowToast(Grid toastToShow)
        {
            var showOpacityAnim = new Animation(v => toastToShow.Opacity = v, 0, 1, Easing.SinIn);
            var showScaleAnim = new Animation(v => toastToShow.Scale = v, 0.5, 1, Easing.SinIn);
            var toastAnim = new Animation();
            toastAnim.Add(0, 1, showOpacityAnim);
            toastAnim.Add(0, 1, showScaleAnim);
            // Both the show and hide animations run under the handle "HintAnimation" on this page,
            // so starting one replaces any animation still running under that name. The finish
            // callback waits 3000 ms after the 1000 ms fade-in, so a toast stays fully shown for
            // about three seconds before the 500 ms fade-out.
            toastAnim.Commit(this, "HintAnimation", 30, 1000, Easing.Linear, async (d, b) =>
            {
                await Task.Delay(3000);
                HideToast(toastToShow);
            });
        }
        private void HideToast(Grid toastToHide)
        {
            var showOpacityAnim = new Animation(v => toastToHide.Opacity = v, 1, 0, Easing.SinOut);
            var showScaleAnim = new Animation(v => toastToHide.Scale = v, 1, 0.5, Easing.SinOut);
            var toastAnim = new Animation();
            toastAnim.Add(0, 1, showOpacityAnim);
            toastAnim.Add(0, 1, showScaleAnim);
            toastAnim.Commit(this, "HintAnimation", 30, 500, Easing.Linear);
        }

        private async void OnSelectCommunity(object sender, ItemTappedEventArgs e)
        {
            // A tapped item that is not a CommunityGroupViewModel leaves _selectedGroup null, and
            // the next line then throws.
            _selectedGroup = e.Item as CommunityGroupViewModel;
            await _selectedGroup.OnSelectedGroupCommand();
        }

        private void ShowRegMessage(BooleanChoosePopupMessage msg)
        {
            // The messenger is shared across the app, so messages meant for other contexts are
            // ignored here.
            if (msg.Context != MessageContext.CommunityRegistration)
                return;

            // Only one BooleanChoosePopup may be shown at a time; a repeated registration message
            // while one is open is ignored.
            if (MainGrid.Children.Any(item => item.GetType() == typeof(BooleanChoosePopup)))
                return;

            var popup = new BooleanChoosePopup
            {
                BindingContext = msg.ViewModel
            };

            MainGrid.Children.Add(popup);
            popup.Show();
        }


        private void ShowGroupJoinMessage(string title, string cancelText, string imageSouce, string owner, bool hasNoButton = false, MvxCommand<string> yesCommand = null, MvxCommand noCommand = null)
        {
            // Only one join popup may be open at a time; further calls return before building a
            // view model or attaching button handlers.
            if (MainGrid.Children.Any(item => item.GetType() == typeof(CommunityGroupJoinPopup)))
                return;

            var popup = new CommunityGroupJoinPopup
            {
                BindingContext = new CommunityGroupJoinPopupViewModel(title, cancelText, imageSouce, owner, yesCommand, null, hasNoButton, noCommand)
            };

            popup.YesButton.Clicked += OnPopupYesButton;
            popup.NoButton.Clicked += OnPopupNoButton;
            MainGrid.Children.Add(popup);
            popup.Show();
        }

        private async void OnPopupYesButton(object sender, EventArgs e)
        {
            var vm = ((MvxBindingContext)BindingContext).DataContext as CommunityTabViewModel;
            var nav = Mvx.IoCProvider.Resolve<INavigationController>();
            var langConverter = Mvx.IoCProvider.Resolve<ILanguageConverter>();
            var navService = Mvx.IoCProvider.Resolve<IMvxNavigationService>();
            var cloudService = Mvx.IoCProvider.Resolve<ICloudService>();
            var messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
            var logProvider = Mvx.IoCProvider.Resolve<IMvxLogProvider>();
            var likeRepo = Mvx.IoCProvider.Resolve<ILikeRepository>();
            var localProperties = Mvx.IoCProvider.Resolve<ILocalPropertiesService>();
            var recordedVideoRepo = Mvx.IoCProvider.Resolve<IRecordedVideoRepo>();
            var bibleRepo = Mvx.IoCProvider.Resolve<IBibleRepo>();
            var memoryService = Mvx.IoCProvider.Resolve<IMemoryService>();
            var videoRepo = Mvx.IoCProvider.Resolve<IVideoRepo>();
            var commRepo = Mvx.IoCProvider.Resolve<ICommunityGroupRepo>();

            // _selectedGroup is set by the last list tap, so the join and the no-button handler
            // act on whatever group was tapped most recently.
            var model = await vm.GroupJoin(_selectedGroup.CommunityGroup);
            // The returned membership is added locally only when it belongs to the selected group;
            // a null result or a different group id leaves the list unchanged and opens nothing.
            if (model != null && model.CommunityGroupId == _selectedGroup.CommunityGroup.Id)
            {
                model.UserName = cloudService.LoggedUser.Username;
                // The new member is added to the in-memory group before the video wall is built,
                // so that view model starts with the user counted as a member.
                _selectedGroup.CommunityGroup.GroupMembers.Add(model);
                // The video wall view model is constructed by hand here, so every dependency is
                // resolved from the IoC container above.
                var vwvm = new CommunityGroupVideoWallViewModel(_selectedGroup, likeRepo, cloudService, localProperties, nav, logProvider, navService, recordedVideoRepo, messenger, bibleRepo, memoryService, videoRepo, langConverter, commRepo);
                var p = new CommunityGroupVideoWallPage() { BindingContext = new MvxBindingContext(vwvm) };
                await Navigation.PushAsync(p);
            }


        }

        private void OnPopupNoButton(object sender, EventArgs e)
        {
            var vm = ((MvxBindingContext)BindingContext).DataContext as CommunityTabViewModel;
            // Declining removes the invitation and then rebuilds the list so the group no longer
            // shows as invited.
            vm.ClearInvitation(_selectedGroup.CommunityGroup);
            vm.RefreshList();
        }

        private void _communityGroupListView_Scrolled(object sender, ScrolledEventArgs e)
        {
            // Failures while hiding the keyboard are swallowed so that scrolling never throws from
            // this handler.
            try
            {
                DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            }
            catch (Exception)
            {
            }
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            }
            catch
            { }
        }
    }
}
