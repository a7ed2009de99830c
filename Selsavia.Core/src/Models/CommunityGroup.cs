/*
 * Client-side community group row that can be rebuilt from its DTO. Each DTO member is converted
 * into a new CommunityGroupMember, so the group holds its own member objects.
 */
using Selsavia.Core.Interfaces;
using System.Collections.Generic;

namespace Selsavia.Core.Models
{
    public class CommunityGroup : TableData
    {
        public CommunityGroup()
        {
             
        }

        public CommunityGroup(CommunityGroupDTO communityGroupDTO)
        {
            Id = communityGroupDTO.Id;
            CreatedAt = communityGroupDTO.CreatedAt;
            UpdatedAt = communityGroupDTO.UpdatedAt;
            // Copies the Version array reference, so the group and the DTO share one byte array.
            Version = communityGroupDTO.Version;
            CommunityGroupName = communityGroupDTO.CommunityGroupName;
            ShowInSearch = communityGroupDTO.ShowInSearch;
            IconURL = communityGroupDTO.IconURL;
            GroupMembers = new List<CommunityGroupMember>();
            // Iterates the DTO's member sequence directly. A null GroupMembers on the DTO throws
            // NullReferenceException; an empty one gives an empty list.
            foreach (var member in communityGroupDTO.GroupMembers)
            {
                GroupMembers.Add(new CommunityGroupMember(member));
            }
        }

        public string CommunityGroupName { get; set; }
        public bool ShowInSearch { get; set; }
        public string IconURL { get; set; }
        public List<CommunityGroupMember> GroupMembers { get; set; }
    }
}
