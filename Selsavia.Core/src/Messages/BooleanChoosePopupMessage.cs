/*
 * Carries a BooleanChoosePopupViewModel through the MvvmCross messenger, fixed at construction.
 */
using MvvmCross.Plugin.Messenger;
using Selsavia.Core.ViewModels.Popup;

namespace Selsavia.Core.Messages
{   
    public class BooleanChoosePopupMessage : MvxMessage
    {
        public BooleanChoosePopupMessage(object sender, BooleanChoosePopupViewModel viewModel) : base(sender)
        {
            ViewModel = viewModel;
        }

        /// <summary>
        /// Declared with new, so this property is reached only through this message type and never
        /// through an MvxMessage reference.
        /// </summary>
        public new MessageContext Context { get; set; }

        public BooleanChoosePopupViewModel ViewModel { get; private set; }
    }
}
