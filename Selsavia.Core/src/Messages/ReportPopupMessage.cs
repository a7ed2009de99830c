/*
 * Carries a ReportPopupViewModel through the messenger, fixed at construction.
 */
using Selsavia.Core.ViewModels.Popup;
using MvvmCross.Plugin.Messenger;

namespace Selsavia.Core.Messages
{
    public class ReportPopupMessage : MvxMessage
    {
        public ReportPopupViewModel ViewModel { get; private set; }
        
        public ReportPopupMessage(object sender, ReportPopupViewModel vm) : base(sender)
        {
            ViewModel = vm;
        }
}
}
