using MvvmCross.Plugin.Messenger;

namespace Selsavia.Core
{
    /// <summary>
    /// Sent by the Forms app when it starts, sleeps or resumes.
    /// </summary>
    public class AppLifecycleEventChangedMessage : MvxMessage
    {
        public AppLifecycleEventChangedMessage(object sender) : base(sender)
        {
        }

        public AppLifecycleEventType AppEvent { get; set; }
    }
}
