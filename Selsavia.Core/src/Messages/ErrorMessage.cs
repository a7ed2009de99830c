/*
 * Messenger message whose ShowError flag stays false until the publisher sets it.
 */
using MvvmCross.Plugin.Messenger;

namespace Selsavia.Core.Messages
{
    public class ErrorMessage : MvxMessage
    {
        public ErrorMessage(object sender) : base(sender)
        {

        }

        public bool ShowError { get; set; }
    }
}
