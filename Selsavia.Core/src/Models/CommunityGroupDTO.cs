/*
 * Transfer shape of a community group. It is built from the client model by copying its fields and
 * turning each member into a CommunityGroupMemberDTO. Members are exposed as IEnumerable rather
 * than List.
 */
using Selsavia.Core.Interfaces;
using System.Collections.Generic;
using System.Linq;

namespace Selsavia.Core.Models
{
    public class CommunityGroupDTO : TableData
    {
        public CommunityGroupDTO()
        {
        }

        public CommunityGroupDTO(CommunityGroup communityGroup)
        {
            Id = communityGroup.Id;
            CreatedAt = communityGroup.CreatedAt;
            UpdatedAt = communityGroup.UpdatedAt;
            // Version is assigned by reference, so the DTO and the model share the same byte
            // array.
            Version = communityGroup.Version;
            CommunityGroupName = communityGroup.CommunityGroupName;
            ShowInSearch = communityGroup.ShowInSearch;
            IconURL = communityGroup.IconURL;

            GroupMembers = new List<CommunityGroupMemberDTO>();

            var gm = new List<CommunityGroupMemberDTO>();
            // A null or empty member list on the model leaves GroupMembers as an empty list, never
            // null, so it can always be enumerated after this constructor.
            if (communityGroup.GroupMembers != null && communityGroup.GroupMembers.Any())
            {
                foreach (var cgm in communityGroup.GroupMembers)
                {
                    gm.Add(new CommunityGroupMemberDTO(cgm));
                }
            }
            GroupMembers = gm;
        }

        public string CommunityGroupName { get; set; }
        public bool ShowInSearch { get; set; }
        public string IconURL { get; set; }
        public IEnumerable<CommunityGroupMemberDTO> GroupMembers { get; set; }
    }
}
