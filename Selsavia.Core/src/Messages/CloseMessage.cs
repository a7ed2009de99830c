/*
 * Messenger request to close a view. The flag, false by default, also asks that every page
 * navigated from a tab be closed.
 */
using MvvmCross.Plugin.Messenger;

namespace Selsavia.Core.Messages
{
    public class CloseMessage : MvxMessage
    {
        public CloseMessage(object sender, bool closeAllTabNavigatedPages = false) : base(sender)
        {
            CloseAllTabNavigatedPages = closeAllTabNavigatedPages;
        }

        public bool CloseAllTabNavigatedPages { get; set; }
    }
}
