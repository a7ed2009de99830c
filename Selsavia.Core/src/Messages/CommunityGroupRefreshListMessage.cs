/*
 * Payload-free messenger signal; subscribers react only to its type and sender.
 */
using MvvmCross.Plugin.Messenger;


namespace Selsavia.Core.Messages
{
    public class CommunityGroupRefreshListMessage : MvxMessage
    {
        public CommunityGroupRefreshListMessage(object sender) : base(sender)
        { }
    }
}
