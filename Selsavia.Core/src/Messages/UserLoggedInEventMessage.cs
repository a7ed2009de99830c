/*
 * Payload-free messenger signal for a user-logged-in event; subscribers use only its type and
 * sender.
 */
using MvvmCross.Plugin.Messenger;

namespace Selsavia.Core.Messages
{
    public class UserLoggedInEventMessage : MvxMessage
    {
        public UserLoggedInEventMessage(object sender) : base(sender)
        {
            
        }
    }
}
