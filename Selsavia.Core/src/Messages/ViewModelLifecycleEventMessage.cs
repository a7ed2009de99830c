/*
 * Messenger notice whose ViewModelEvent value is assigned after construction rather than passed
 * in.
 */
using MvvmCross.Plugin.Messenger;

namespace Selsavia.Core.Messages
{
    public class ViewModelLifecycleEventMessage : MvxMessage
    {
        public ViewModelLifecycleEventMessage(object sender) : base(sender)
        {
        }

        public ViewModelLifecycleEventType ViewModelEvent { get; set; }
    }
}
