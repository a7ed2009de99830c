/*
 * Carries a SharePopupViewModel through the messenger, fixed at construction.
 */
using MvvmCross.Plugin.Messenger;
using Selsavia.Core.ViewModels.Popup;

namespace Selsavia.Core.Messages
{
    public class SharePopupMessage : MvxMessage
    {
        public SharePopupViewModel ViewModel { get; private set; }

        public SharePopupMessage(object sender, SharePopupViewModel vm) : base(sender)
        {
            ViewModel = vm;
        }
    }
}
