/*
 * Backs one member row of a community group and persists changes to that member's admin flag. The
 * constructor copies the model's IsAdmin into the bindable IsAdmin property. When
 * IsAdminToggledCommand runs, IsAdminToggled fetches the group again, confirms the member is still
 * listed, and saves a clone that carries the new flag. The model's own flag changes only after the
 * save succeeds. If the group can't be fetched or the save fails, IsAdmin is set back and an
 * ErrorMessage is published. LoadingPopupMessage show and hide messages surround the work.
 */
using Selsavia.Core.Interfaces;
using Selsavia.Core.Messages;
using Selsavia.Core.Models;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Selsavia.Core.ViewModels.Pages.Community
{
    public class CommunityGroupMemberViewModel : MvxViewModel
    {
        ICommunityGroupRepo _communityGroupRepo;
        IMvxMessenger _messenger;

        CommunityGroupMember _communityGroupMember;
        bool _isAdmin;

        public CommunityGroupMemberViewModel(CommunityGroupMember communityGroupMember, ICommunityGroupRepo communityGroupRepo, IMvxMessenger messenger)
        {
            _communityGroupMember = communityGroupMember;

            IsAdmin = _communityGroupMember.IsAdmin;

            _messenger = messenger;
            _communityGroupRepo = communityGroupRepo;

            IsAdminToggledCommand = new MvxAsyncCommand<bool>(IsAdminToggled);
        }

        public CommunityGroupMember CommunityGroupMember
        {
            get => _communityGroupMember;
            set => SetProperty(ref _communityGroupMember, value);
        }

        public bool IsAdmin
        {
            get => _isAdmin;
            set => SetProperty(ref _isAdmin, value);
        }

        public MvxAsyncCommand<bool> IsAdminToggledCommand { get; set; }

        public async Task IsAdminToggled(bool isToggled)
        {
            // Runs only when the requested value differs from the model's stored flag, so a
            // binding that echoes the current value does nothing.
            if (isToggled != CommunityGroupMember.IsAdmin)
            {
                // Hides any earlier error before the loading popup appears.
                _messenger.Publish(new ErrorMessage(this) { ShowError = false });
                _messenger.Publish(new LoadingPopupMessage(this) { ShowIt = true });           

                // For owners nothing is fetched or saved; only the popup is shown and hidden.
                if (!CommunityGroupMember.IsOwner)
                {
                    var communityGroup = await _communityGroupRepo.GetCommunityGroupById(CommunityGroupMember.CommunityGroupId);

                    if (communityGroup == null)
                    {
                        // Sets IsAdmin to the opposite of the request. For example, switching on
                        // while the group can't be read leaves IsAdmin false.
                        IsAdmin = !(isToggled);
                        _messenger.Publish(new ErrorMessage(this) { ShowError = true });
                    }
                    else
                    {
                        // Membership is checked by UserId against the freshly fetched group, not
                        // against the cached model.
                        if (communityGroup.GroupMembers.Where(x => x.UserId == CommunityGroupMember.UserId).Count() > 0)
                        {
                            IsAdmin = isToggled;

                            // The clone carries the new flag, so the model is untouched until the
                            // repo confirms. A null result from the update counts as failure.
                            var communityGroupMember = (CommunityGroupMember)CommunityGroupMember.Clone();
                            communityGroupMember.IsAdmin = IsAdmin;

                            if (await _communityGroupRepo.UpdateCommunityGroupMember(communityGroupMember) == null)
                            {
                                IsAdmin = !(isToggled);
                                _messenger.Publish(new ErrorMessage(this) { ShowError = true });
                            }
                            else
                            {
                                CommunityGroupMember.IsAdmin = IsAdmin;
                            }
                        }
                    }
                }

                _messenger.Publish(new LoadingPopupMessage(this) { ShowIt = false });
            }
        }
    }
}
