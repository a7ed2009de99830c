using System.Linq;
using System.Threading.Tasks;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Selsavia.Core.Interfaces;
using Selsavia.Core.Messages;
using Selsavia.Core.Models;
using Selsavia.Core.ViewModels.Popup;

namespace Selsavia.Core.ViewModels.Pages
{
    /// <summary>
    /// One row of the community list: a group, a pending invitation to a group, or (IsNewGroup)
    /// the row that creates a group, which has no CommunityGroup.
    /// </summary>
    public class CommunityGroupViewModel : MvxViewModel
    {
        private readonly ICloudService _cloudService;
        private readonly ILanguageConverter _languageConverter;
        private bool _inEditMode;

        public CommunityGroupViewModel(CommunityGroup group, ICloudService cloudService, ILanguageConverter languageConverter)
        {
            CommunityGroup = group;
            _cloudService = cloudService;
            _languageConverter = languageConverter;
        }

        public CommunityGroup CommunityGroup { get; }

        public bool? IsNewGroup { get; set; }

        public bool IsInvitation { get; set; }

        public bool IsMember => _cloudService.LoggedUser != null && CommunityGroup?.GroupMembers?.Any(m => m.UserId == _cloudService.LoggedUser.Id) == true;

        public bool OnlyOneMember => CommunityGroup?.GroupMembers?.Count == 1;

        public bool InEditMode
        {
            get => _inEditMode;
            set => SetProperty(ref _inEditMode, value);
        }

        public string Owner
        {
            get
            {
                var owner = CommunityGroup?.GroupMembers?.FirstOrDefault(m => m.IsOwner);
                return owner == null ? "" : _languageConverter.Convert("lblOwner") + " " + owner.UserName;
            }
        }

        /// <summary>
        /// Routes a tap on the row: a guest is asked to sign in (CommunityRegistration popup), the
        /// new-group row opens group creation, an invitation or a group the user is not in asks to
        /// join (CommunityGroupJoinPopupMessage, Context Community; an invitation can be declined),
        /// and a member's group opens its wall (OpenTabModel named after the wall view model).
        /// </summary>
        public Task OnSelectedGroupCommand()
        {
            var messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
            var navigationController = Mvx.IoCProvider.Resolve<INavigationController>();
            if (_cloudService.LoggedUser == null)
            {
                messenger.Publish(new BooleanChoosePopupMessage(this, new BooleanChoosePopupViewModel(
                    _languageConverter.Convert("lblRegNeededTitle"),
                    _languageConverter.Convert("lblRegNeededCommunityContent"),
                    _languageConverter.Convert("btnSignUp"),
                    _languageConverter.Convert("btnAlreadySignIn"),
                    new MvxCommand(navigationController.ShowSignup),
                    new MvxCommand(navigationController.ShowLogin)))
                { Context = MessageContext.CommunityRegistration });
            }
            else if (IsNewGroup == true)
            {
                navigationController.GoToNewCommunityGroup();
            }
            else if (IsInvitation || !IsMember)
            {
                messenger.Publish(new CommunityGroupJoinPopupMessage(this, new CommunityGroupJoinPopupViewModel(
                    _languageConverter.Convert("lblJoin") + CommunityGroup.CommunityGroupName + "?",
                    _languageConverter.Convert("lblCancel"),
                    CommunityGroup.IconURL,
                    Owner,
                    new MvxAsyncCommand<string>(_ => Join()),
                    CommunityGroup.Id,
                    IsInvitation,
                    IsInvitation ? new MvxAsyncCommand(Decline) : null))
                { Context = MessageContext.Community });
            }
            else
            {
                messenger.Publish(new OpenTabModel(nameof(CommunityGroupVideoWallViewModel), CommunityGroup));
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Adds the user to the group, then opens its wall. A failed join changes nothing.
        /// </summary>
        public async Task<CommunityGroupMember> Join()
        {
            var repo = Mvx.IoCProvider.Resolve<ICommunityGroupRepo>();
            var member = await repo.JoinCommunityGroup(CommunityGroup);
            if (member == null || member.CommunityGroupId != CommunityGroup.Id)
            {
                return null;
            }
            member.UserName = _cloudService.LoggedUser.Username;
            CommunityGroup.GroupMembers.Add(member);
            if (IsInvitation)
            {
                IsInvitation = false;
                await repo.ClearInvitationGroupId();
            }
            await RaisePropertyChanged(() => IsMember);
            Mvx.IoCProvider.Resolve<IMvxMessenger>().Publish(new OpenTabModel(nameof(CommunityGroupVideoWallViewModel), CommunityGroup));
            return member;
        }

        private async Task Decline()
        {
            await Mvx.IoCProvider.Resolve<ICommunityGroupRepo>().ClearInvitationGroupId();
            Mvx.IoCProvider.Resolve<IMvxMessenger>().Publish(new CommunityGroupRefreshListMessage(this));
        }
    }
}
