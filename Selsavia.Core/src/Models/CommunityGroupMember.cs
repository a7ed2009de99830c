/*
 * Client-side membership row linking a user to a community group, with display names and owner and
 * admin flags. It can be built from its DTO and cloned.
 */
using Selsavia.Core.Interfaces;
using System;

namespace Selsavia.Core.Models
{
    public class CommunityGroupMember : TableData, ICloneable
    {
        public CommunityGroupMember()
        {
        }

        /// <summary>
        /// Copies every field one for one. CommunityGroupMemberDTO has the matching reverse
        /// constructor, so adding a field means updating both constructors or the value is lost on
        /// conversion.
        /// </summary>
        public CommunityGroupMember(CommunityGroupMemberDTO communityGroupMemberDTO)
        {
            Id = communityGroupMemberDTO.Id;
            CreatedAt = communityGroupMemberDTO.CreatedAt;
            UpdatedAt = communityGroupMemberDTO.UpdatedAt;
            Version = communityGroupMemberDTO.Version;
            CommunityGroupName = communityGroupMemberDTO.CommunityGroupName;
            CommunityGroupId = communityGroupMemberDTO.CommunityGroupId;
            UserId = communityGroupMemberDTO.UserId;
            UserName = communityGroupMemberDTO.UserName;
            FirstName = communityGroupMemberDTO.FirstName;
            Surname = communityGroupMemberDTO.Surname;
            IsOwner = communityGroupMemberDTO.IsOwner;
            IsAdmin = communityGroupMemberDTO.IsAdmin;
        }

        public string CommunityGroupId { get; set; }
        public string CommunityGroupName { get; set; }
        public string UserId { get; set; }
        public string UserName { get; set; }
        public string FirstName { get; set; }
        public string Surname { get; set; }
        public bool IsOwner { get; set; }
        public bool IsAdmin { get; set; }

        /// <summary>
        /// MemberwiseClone makes a shallow copy. Strings are immutable, but the Version byte array
        /// is shared between original and clone, so writing into it changes both.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
