using MvvmCross.Plugin.Messenger;

namespace Selsavia.Core
{
    /// <summary>
    /// Asks the named page to reload its data.
    /// </summary>
    public class RefreshModel : MvxMessage
    {
        public RefreshModel(string pageName) : base(new object())
        {
            PageName = pageName;
        }

        public string PageName { get; }
    }
}
