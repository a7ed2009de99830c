/*
 * Carries a DismissPopupViewModel through the messenger, with a settable MessageContext.
 */
using MvvmCross.Plugin.Messenger;
using Selsavia.Core.ViewModels.Popup;

namespace Selsavia.Core.Messages
{
    public class DismissPopupMessage : MvxMessage
    {
        public DismissPopupMessage(object sender, DismissPopupViewModel viewModel) : base(sender)
        {
            ViewModel = viewModel;
        }

        /// <summary>
        /// Declared with new, so an MvxMessage reference does not reach this property.
        /// </summary>
        public new MessageContext Context { get; set; }

        public DismissPopupViewModel ViewModel { get; private set; }
    }
}
