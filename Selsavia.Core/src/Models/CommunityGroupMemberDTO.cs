/*
 * Transfer shape of a group membership with the same fields as CommunityGroupMember, filled field
 * for field from it.
 */
using Selsavia.Core.Interfaces;

namespace Selsavia.Core.Models
{
    public class CommunityGroupMemberDTO : TableData
    {
        public CommunityGroupMemberDTO()
        {
        }

        /// <summary>
        /// Version is copied by reference, so the member and its DTO share one byte array. Any
        /// field not copied here is dropped when a member is converted to a DTO.
        /// </summary>
        public CommunityGroupMemberDTO(CommunityGroupMember communityGroupMember)
        {
            Id = communityGroupMember.Id;
            CreatedAt = communityGroupMember.CreatedAt;
            UpdatedAt = communityGroupMember.UpdatedAt;
            Version = communityGroupMember.Version;
            CommunityGroupName = communityGroupMember.CommunityGroupName;
            CommunityGroupId = communityGroupMember.CommunityGroupId;
            UserId = communityGroupMember.UserId;
            UserName = communityGroupMember.UserName;
            FirstName = communityGroupMember.FirstName;
            Surname = communityGroupMember.Surname;
            IsOwner = communityGroupMember.IsOwner;
            IsAdmin = communityGroupMember.IsAdmin;
        }

        public string CommunityGroupId { get; set; }
        public string CommunityGroupName { get; set; }
        public string UserId { get; set; }
        public string UserName { get; set; }
        public string FirstName { get; set; }
        public string Surname { get; set; }
        public bool IsOwner { get; set; }
        public bool IsAdmin { get; set; }
    }
}
