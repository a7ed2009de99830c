/*
 * Carries a TwoChoicePopupViewModel through the messenger, with a settable MessageContext.
 */
using MvvmCross.Plugin.Messenger;
using Selsavia.Core.ViewModels.Popup;

namespace Selsavia.Core.Messages
{
    public class TwoChoicePopupMessage : MvxMessage
    {
        public TwoChoicePopupMessage(object sender, TwoChoicePopupViewModel viewModel) : base(sender)
        {
            ViewModel = viewModel;
        }

        /// <summary>
        /// Declared with new, so it is reached only through this message type.
        /// </summary>
        public new MessageContext Context { get; set; }

        public TwoChoicePopupViewModel ViewModel { get; private set; }
    }
}
