/*
 * Backs a page for inviting members to a given community group. The invite command opens the
 * platform share sheet with a link built from the group's Id and then logs an analytics event. The
 * continue command publishes a CloseMessage, so a messenger subscriber closes the page instead of
 * the navigation controller.
 */
using System;
using System.Threading.Tasks;
using Selsavia.Core.Interfaces;
using Selsavia.Core.Messages;
using Selsavia.Core.Models;
using Selsavia.Core.ViewModels.Popup;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using Plugin.Media;
using Plugin.Media.Abstractions;
using MvvmCross.Plugin.Messenger;
using System.Collections.Generic;
using MvvmCross.ViewModels;
using Microsoft.AppCenter.Crashes;
using Xamarin.Essentials;

namespace Selsavia.Core.ViewModels.Pages
{
    public class CommunityGroupAddMembersViewModel : BaseViewModel
    {
        private readonly IMvxMessenger _messenger;
        public ILanguageConverter _languageConverter;
        public MvxAsyncCommand InviteCommand { get; set; }
        public MvxCommand ContinueToGroupCommand { get; set; }

        private CommunityGroup _communityGroup;
        public CommunityGroup CommunityGroup
        {
            get => _communityGroup;
            set => SetProperty(ref _communityGroup, value);
        }

        /// <summary>
        /// A fixed name is used, so analytics does not depend on MainTitle the way the base
        /// fallback would.
        /// </summary>
        public override string AnalyticsScreenName
        {
            get
            {
                return "CommunityGroupAddMembers";
            }
        }


        public CommunityGroupAddMembersViewModel(CommunityGroup communityGroup, ILanguageConverter languageConverter, ICloudService cloudService, INavigationController nav, IMvxLogProvider logProvider, IMvxNavigationService navigationService, IMvxMessenger messenger)
            : base(cloudService, nav, logProvider, navigationService)
        {
            _languageConverter = languageConverter;
            _messenger = messenger;
            CommunityGroup = communityGroup;
            InviteCommand = new MvxAsyncCommand(Invite);
            ContinueToGroupCommand = new MvxCommand(ContinueToGroup);
        }

        public async Task Invite()
        {
            ShareTextRequest request = new ShareTextRequest();
            // The link is a fixed base address with the group Id appended as-is, without URL
            // encoding. For example, Id "abc" makes the link end in "?id=abc".
            request.Uri = $"https://invites.example/app/communityinvite?id=" + CommunityGroup.Id;
            request.Title = _languageConverter.Convert("lblShareCommunityGroup");
            await Share.RequestAsync(request);
            // The event is logged only after the share request completes without throwing.
            this.LogEvent("CommunityGroups_ShareInvite_Clicked", new Dictionary<string, string>() { { "CommunityGroupId", CommunityGroup.Id } });
        }

        public void ContinueToGroup()
        {
            // This passes false as the second argument, the same value
            // CommunityGroupAdminViewModel.Close passes; its CloseMultiple passes true instead.
            _messenger.Publish<CloseMessage>(new CloseMessage(this, false));
        }
    }
}
