/*
 * Carries a CommunityGroupJoinPopupViewModel through the messenger, fixed at construction.
 */
using MvvmCross.Plugin.Messenger;
using Selsavia.Core.ViewModels.Popup;

namespace Selsavia.Core.Messages
{
    public class CommunityGroupJoinPopupMessage : MvxMessage
    {
        public CommunityGroupJoinPopupMessage(object sender, CommunityGroupJoinPopupViewModel viewModel) : base(sender)
        {
            ViewModel = viewModel;
        }

        /// <summary>
        /// Declared with new, so it is read only through this message type and never through an
        /// MvxMessage reference.
        /// </summary>
        public new MessageContext Context { get; set; }

        public CommunityGroupJoinPopupViewModel ViewModel { get; private set; }
    }

}
