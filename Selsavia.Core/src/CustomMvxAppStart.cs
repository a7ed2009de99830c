using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace Selsavia.Core
{
    /// <summary>
    /// App start that can be run again: ResetStart shows the first screen anew, which rebuilds the
    /// pages, e.g. in a newly chosen app language. Instance is the one built, or null.
    /// </summary>
    public class CustomMvxAppStart<TViewModel> : MvxAppStart<TViewModel> where TViewModel : IMvxViewModel
    {
        public static CustomMvxAppStart<TViewModel> Instance { get; private set; }

        public CustomMvxAppStart(IMvxApplication application, IMvxNavigationService navigationService) : base(application, navigationService)
        {
            Instance = this;
        }

        public override void ResetStart()
        {
            base.ResetStart();
            Start();
        }
    }
}
