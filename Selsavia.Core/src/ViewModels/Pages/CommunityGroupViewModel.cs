/*
 * A list row that answers membership and ownership questions from its group's member list. It
 * compares members against the cloud service's signed-in user and takes the owner label's text
 * from the language converter.
 */
using System.Linq;
using MvvmCross.ViewModels;
using Selsavia.Core.Interfaces;
using Selsavia.Core.Models;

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

        /// <summary>
        /// This is a plain property, so unlike InEditMode, changes raise no notification.
        /// </summary>
        public bool? IsNewGroup { get; set; }

        public bool IsInvitation { get; set; }

        /// <summary>
        /// A create-group row has no group, and a group may have no member list. In either case the
        /// chain yields null, and "== true" turns that into false. With nobody signed in, the
        /// result is also false.
        /// </summary>
        public bool IsMember => _cloudService.LoggedUser != null && CommunityGroup?.GroupMembers?.Any(m => m.UserId == _cloudService.LoggedUser.Id) == true;

        /// <summary>
        /// A null group or member list gives false, not an exception.
        /// </summary>
        public bool OnlyOneMember => CommunityGroup?.GroupMembers?.Count == 1;

        public bool InEditMode
        {
            get => _inEditMode;
            // SetProperty notifies bound views only when the value actually changes.
            set => SetProperty(ref _inEditMode, value);
        }

        public string Owner
        {
            get
            {
                // If several members are flagged as owner, the first in list order is shown.
                var owner = CommunityGroup?.GroupMembers?.FirstOrDefault(m => m.IsOwner);
                // The result is the localized "lblOwner" text, a space and the owner's name. With
                // no owner it is empty.
                return owner == null ? "" : _languageConverter.Convert("lblOwner") + " " + owner.UserName;
            }
        }
    }
}
