/*
 * Messenger toggle for a loading popup. ShowIt is false unless the publisher sets it.
 */
using MvvmCross.Plugin.Messenger;

namespace Selsavia.Core.Messages
{
    public class LoadingPopupMessage : MvxMessage
    {
        public LoadingPopupMessage(object sender) : base(sender)
        {

        }

        public bool ShowIt { get; set; }
    }
}
