/*
 * Messenger payload announcing updated achievements. Achievements is set after construction, so a
 * subscriber can receive null.
 */
using MvvmCross.Plugin.Messenger;
using Selsavia.Core.Repositories.Sync;

namespace Selsavia.Core.Messages
{
    public class AchievementsUpdatedMessage : MvxMessage
    {
        public AchievementsUpdatedMessage(object sender) : base(sender)
        {
        }
        public UserAchievements Achievements { get; set; }
    }
}
