/*
 * Messenger notice carrying a Y scroll value, fixed at construction.
 */
using MvvmCross.Plugin.Messenger;

namespace Selsavia.Core.Messages
{
	public class ScrollMessage : MvxMessage
	{
		public double Y { get; private set; }

		public ScrollMessage(object sender, double y) : base(sender)
		{
			Y = y;
		}
	}
}
