using MvvmCross.Plugin.Messenger;
using Selsavia.Core.Models;

namespace Selsavia.Core
{
    /// <summary>
    /// Asks the home page to show the named page, with the community group it is about (may be null).
    /// </summary>
    public class OpenTabModel : MvxMessage
    {
        public OpenTabModel(string tabName, CommunityGroup payload) : base(new object())
        {
            TabName = tabName;
            Payload = payload;
        }

        public string TabName { get; }
        public CommunityGroup Payload { get; }
    }
}
