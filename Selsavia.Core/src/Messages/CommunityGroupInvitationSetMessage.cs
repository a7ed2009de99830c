/*
 * Messenger payload carrying a lowercase-named id string, which is set after construction rather
 * than through the constructor.
 */
using MvvmCross.Plugin.Messenger;

namespace Selsavia.Core.Messages
{
    public class CommunityGroupInvitationSetMessage : MvxMessage
    {
        public CommunityGroupInvitationSetMessage(object sender) : base(sender)
        {

        }
        public string id { get; set; }
    }
}
