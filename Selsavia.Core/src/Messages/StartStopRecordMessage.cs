/*
 * Messenger command whose public Start field, false by default, selects between starting and
 * stopping a recording.
 */
using MvvmCross.Plugin.Messenger;

namespace Selsavia.Core.Messages
{
    public class StartStopRecordMessage : MvxMessage
    {
		public StartStopRecordMessage(object sender) : base(sender) { }

		public bool Start;
	}
}
