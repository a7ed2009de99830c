/*
 * Messenger notice carrying the CommunityGroup that was created; the property stays settable after
 * construction.
 */
using MvvmCross.Plugin.Messenger;
using Selsavia.Core.Models;

namespace Selsavia.Core.Messages
{
    public class GroupCreatedMessage : MvxMessage
    {
        public GroupCreatedMessage(object sender, CommunityGroup communityGroup) : base(sender)
        {
            CommunityGroup = communityGroup;
        }

        public CommunityGroup CommunityGroup { get; set; }
    }
}
