/*
 * Messenger request naming the HomePageTabs value to switch to, held in a public field.
 */
using MvvmCross.Plugin.Messenger;
using Selsavia.Core.ViewModels;

namespace Selsavia.Core.Messages
{
    public class GoToHomePageTabMessage : MvxMessage
    {
        public HomePageTabs TargetTab;

        public GoToHomePageTabMessage(object sender, HomePageTabs targetTab) : base(sender)
        {
            TargetTab = targetTab;
        }
    }
}
