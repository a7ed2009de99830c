/*
 * Declares async storage calls for community groups, their members and a held invitation group id.
 * Group calls take or return CommunityGroup, and member calls return CommunityGroupMember. The
 * invitation id is written, read and cleared by separate calls, so it outlives the call that set
 * it.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Selsavia.Core.Models;

namespace Selsavia.Core.Interfaces
{
    public interface ICommunityGroupRepo
    {
        Task<List<CommunityGroup>> GetCommunityGroupByNameSearch(string searchString);

        Task<List<CommunityGroup>> GetUsersCommunityGroups();

        Task<CommunityGroup> GetCommunityGroupById(string id);

        Task<CommunityGroup> SaveNewCommunityGroup(CommunityGroup newCommunityGroup);

        Task<CommunityGroup> UpdateCommunityGroup(CommunityGroup communityGroup);

        Task<bool> DeleteCommunityGroup(CommunityGroup communityGroup);

        /// <summary>
        /// Takes only the group, so the caller does not name the joining member, unlike
        /// AddCommunityGroupMember, which takes a ready member.
        /// </summary>
        Task<CommunityGroupMember> JoinCommunityGroup(CommunityGroup communityGroup);

        Task<CommunityGroupMember> AddCommunityGroupMember(CommunityGroupMember communityGroupMember);

        Task<CommunityGroupMember> UpdateCommunityGroupMember(CommunityGroupMember communityGroupMember);

        Task<bool> DeleteCommunityGroupMember(CommunityGroupMember communityGroupMember);

        Task SetInvitationCommunityGroupId(string id);
        Task<string> GetInvitationCommunityGroupId();
        Task ClearInvitationGroupId();
    }
}
