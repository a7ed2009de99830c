/*
 * Messenger request carrying the id of the reported item, fixed at construction.
 */
using MvvmCross.Plugin.Messenger;

namespace Selsavia.Core.Messages
{
    public class ReportMessage : MvxMessage
    {
        public string ItemReportedId { get; private set; }

        public ReportMessage(object sender, string itemId) : base(sender)
        {
            ItemReportedId = itemId;
        }
    }
}
