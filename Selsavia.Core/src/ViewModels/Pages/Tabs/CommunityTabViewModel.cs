/*
 * Shows the community tab's list of groups and drives the search, refresh, join and invitation
 * actions that go with it. RefreshList rebuilds the list as one new collection: any pending
 * invitation row comes first, then a row for creating a group, then the signed-in user's groups.
 * LoadInvitation reads the stored invitation id, looks the group up, and either returns it as a
 * row or clears it. Search replaces the list with name matches, and a blank search goes back to
 * RefreshList. Toasts are shown through bindable flags that are switched off again after a fixed
 * delay.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Selsavia.Core.Interfaces;
using Selsavia.Core.Interfaces.SyncRepositories;
using Selsavia.Core.Messages;
using Selsavia.Core.Models;
using Selsavia.Core.ViewModels.Popup;

namespace Selsavia.Core.ViewModels.Pages.Tabs
{
    /// <summary>
    /// Community tab: a pending invitation first, then the row that creates a group, then the
    /// user's groups, or the groups found by a search.
    /// </summary>
    public class CommunityTabViewModel : BaseTabbedViewModel
    {
        private readonly ILanguageConverter _languageConverter;
        private readonly IMvxMessenger _messenger;
        private readonly ICommunityGroupRepo _communityGroupRepo;
        /// <summary>
        /// The tokens are kept in fields because an MvvmCross messenger subscription lasts only as
        /// long as its token is referenced.
        /// </summary>
        private readonly MvxSubscriptionToken _refreshToken, _invitationToken, _loggedInToken;
        private MvxObservableCollection<CommunityGroupViewModel> _communityGroups = new MvxObservableCollection<CommunityGroupViewModel>();
        private CommunityGroupViewModel _invitationCommunityGroup;
        private bool _alreadyMemberToastVisible, _groupDoesNotExistToastVisible, _isRefreshing, _isSearching;
        private string _searchText;

        public CommunityTabViewModel(ILanguageConverter languageConverter, ICloudService cloudService, IBibleRepo bibleRepo, ILocalPropertiesService localPropertiesService,
                                     INavigationController nav, IMvxLogProvider logProvider, IMvxNavigationService navigationService, IUserActivityRepository userActivityRepository,
                                     IMvxMessenger messenger, ILanguageConverter wordConverter, ICommunityGroupRepo communityGroupRepo, IGetPlatformService getPlatformService)
            : base(cloudService, nav, logProvider, navigationService)
        {
            _languageConverter = languageConverter;
            _messenger = messenger;
            _communityGroupRepo = communityGroupRepo;
            SearchCommand = new MvxAsyncCommand<string>(Search);
            // Clearing the search box brings back the user's own groups; non-empty text is only
            // searched when SearchCommand runs.
            SearchTextChangedCommand = new MvxCommand<string>(text => { if (string.IsNullOrEmpty(text)) RefreshList(); });
            PullToRefreshCommand = new MvxCommand(RefreshList);
            // Each of these three messages rebuilds the whole list on the main thread, so a new
            // group, a new invitation or a sign-in all show up without a manual refresh.
            _refreshToken = _messenger.SubscribeOnMainThread<CommunityGroupRefreshListMessage>(_ => RefreshList());
            _invitationToken = _messenger.SubscribeOnMainThread<CommunityGroupInvitationSetMessage>(_ => RefreshList());
            _loggedInToken = _messenger.SubscribeOnMainThread<UserLoggedInEventMessage>(_ => RefreshList());
            // The first load starts in the constructor and is not awaited, so the tab can appear
            // before its rows are filled.
            RefreshList();
        }

        public override string AnalyticsScreenName => "CommunityTab";

        public string Title => _languageConverter.Convert("tabCommunity");

        public IMvxCommand SearchCommand { get; }
        public IMvxCommand SearchTextChangedCommand { get; }
        public IMvxCommand PullToRefreshCommand { get; }

        public MvxObservableCollection<CommunityGroupViewModel> CommunityGroups
        {
            get => _communityGroups;
            set => SetProperty(ref _communityGroups, value);
        }

        /// <summary>
        /// The group of the latest invitation link, once it has been looked up.
        /// </summary>
        public CommunityGroupViewModel InvitationCommunityGroup
        {
            get => _invitationCommunityGroup;
            set => SetProperty(ref _invitationCommunityGroup, value);
        }

        public bool AlreadyMemberToastVisible
        {
            get => _alreadyMemberToastVisible;
            set => SetProperty(ref _alreadyMemberToastVisible, value);
        }

        public bool GroupDoesNotExistToastVisible
        {
            get => _groupDoesNotExistToastVisible;
            set => SetProperty(ref _groupDoesNotExistToastVisible, value);
        }

        public bool IsRefreshing
        {
            get => _isRefreshing;
            set
            {
                SetProperty(ref _isRefreshing, value);
                // IsNotRefreshing has no setter of its own, so its change is raised here whenever
                // IsRefreshing changes.
                RaisePropertyChanged(() => IsNotRefreshing);
            }
        }

        public bool IsNotRefreshing => !_isRefreshing;

        public bool IsSearching
        {
            get => _isSearching;
            set => SetProperty(ref _isSearching, value);
        }

        public string SearchText
        {
            get => _searchText;
            set => SetProperty(ref _searchText, value);
        }

        public void LoginRequired()
        {
            // The popup offers two buttons: one opens sign-up and the other opens login.
            _messenger.Publish(new BooleanChoosePopupMessage(this, new BooleanChoosePopupViewModel(
                _languageConverter.Convert("lblRegNeededTitle"),
                _languageConverter.Convert("lblRegNeededCommunityContent"),
                _languageConverter.Convert("btnSignUp"),
                _languageConverter.Convert("btnAlreadySignIn"),
                new MvxCommand(_navigationController.ShowSignup),
                new MvxCommand(_navigationController.ShowLogin)))
            { Context = MessageContext.CommunityRegistration });
        }

        /// <summary>
        /// Joins the signed-in user to the group; joining the invited group uses up the invitation.
        /// Null when the join failed.
        /// </summary>
        public async Task<CommunityGroupMember> GroupJoin(CommunityGroup group)
        {
            var member = await _communityGroupRepo.JoinCommunityGroup(group);
            if (member != null)
            {
                // A successful join clears the invitation only when the joined group is the
                // invited one; joining any other group leaves it in place.
                ClearInvitation(group);
            }
            return member;
        }

        public void ClearInvitation(CommunityGroup group)
        {
            // Nothing happens unless an invitation is currently held and its group id equals the
            // given group's id.
            if (InvitationCommunityGroup != null && InvitationCommunityGroup.CommunityGroup.Id == group?.Id)
            {
                InvitationCommunityGroup = null;
                _communityGroupRepo.ClearInvitationGroupId();
            }
        }

        /// <summary>
        /// Fills the list in a fixed order. For example, a signed-in user with two groups and a
        /// valid invitation gets four rows: invitation, new-group row, group one, group two. A
        /// guest gets only the new-group row, because the groups list is empty and LoadInvitation
        /// returns no row.
        /// </summary>
        public async void RefreshList()
        {
            IsRefreshing = true;
            try
            {
                var rows = new List<CommunityGroupViewModel>();
                var groups = IsUserLoggedIn ? await _communityGroupRepo.GetUsersCommunityGroups() : new List<CommunityGroup>();
                // A null answer from the repository skips the invitation lookup and is then
                // treated as having no groups.
                var (invitation, alreadyMember) = groups == null ? (null, false) : await LoadInvitation(groups);
                if (invitation != null)
                {
                    rows.Add(invitation);
                }
                rows.Add(new CommunityGroupViewModel(null, _cloudService, _languageConverter) { IsNewGroup = true });
                rows.AddRange((groups ?? new List<CommunityGroup>()).Select(ToViewModel));
                // The collection is replaced as a whole rather than edited, so the bound list
                // receives a single property change.
                CommunityGroups = new MvxObservableCollection<CommunityGroupViewModel>(rows);
                if (alreadyMember)
                {
                    // This toast is awaited inside the try block, so IsRefreshing goes false only
                    // after it has been hidden again.
                    await ShowToast(v => AlreadyMemberToastVisible = v);
                }
            }
            finally
            {
                IsRefreshing = false;
            }
        }

        /// <summary>
        /// Looks up the group of a pending invitation. An unknown group, or one the user is already
        /// in, uses up the invitation; otherwise the invitation row is returned. Guests keep the
        /// invitation for after sign-in.
        /// </summary>
        private async Task<(CommunityGroupViewModel row, bool alreadyMember)> LoadInvitation(List<CommunityGroup> usersGroups)
        {
            var id = await _communityGroupRepo.GetInvitationCommunityGroupId();
            // Guests return here without clearing the stored id. The invitation therefore survives
            // until sign-in, and the UserLoggedInEventMessage subscription then reloads the list
            // and finds it.
            if (string.IsNullOrEmpty(id) || !IsUserLoggedIn)
            {
                return (null, false);
            }
            var group = await _communityGroupRepo.GetCommunityGroupById(id);
            // The property is set before the membership check, so it also holds a group the user
            // is already in.
            InvitationCommunityGroup = group == null ? null : ToViewModel(group);
            if (group == null || usersGroups.Any(g => g.Id == group.Id))
            {
                // Both the unknown group and the already-joined group use up the invitation, so
                // neither case comes back on the next refresh.
                await _communityGroupRepo.ClearInvitationGroupId();
                if (group == null)
                {
                    // This toast is not awaited, so the list is built at once while the toast
                    // hides itself after its delay.
                    _ = ShowToast(v => GroupDoesNotExistToastVisible = v);
                }
                // alreadyMember is true only when the group was found and the user is already in
                // it. RefreshList uses this to show the other toast.
                return (null, group != null);
            }
            // Only a found group that the user has not joined yet is marked as an invitation and
            // returned as the first row.
            InvitationCommunityGroup.IsInvitation = true;
            return (InvitationCommunityGroup, false);
        }

        private async Task Search(string text)
        {
            // Empty or whitespace-only text restores the normal list instead of searching.
            if (string.IsNullOrWhiteSpace(text))
            {
                RefreshList();
                return;
            }
            IsSearching = true;
            try
            {
                // The text is trimmed before searching, and a null result becomes an empty list.
                // The results replace the list without the invitation and new-group rows.
                var found = await _communityGroupRepo.GetCommunityGroupByNameSearch(text.Trim()) ?? new List<CommunityGroup>();
                CommunityGroups = new MvxObservableCollection<CommunityGroupViewModel>(found.Select(ToViewModel));
            }
            finally
            {
                IsSearching = false;
            }
        }

        private CommunityGroupViewModel ToViewModel(CommunityGroup group) => new CommunityGroupViewModel(group, _cloudService, _languageConverter);

        /// <summary>
        /// The page animates a toast when it becomes visible, so it is hidden again once the
        /// animation has run.
        /// </summary>
        private static async Task ShowToast(Action<bool> setVisible)
        {
            setVisible(true);
            // The flag stays true for 4.5 seconds before it is set back to false.
            await Task.Delay(4500);
            setVisible(false);
        }
    }
}
