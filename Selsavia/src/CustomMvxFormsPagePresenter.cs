/*
 * Adjusts MvvmCross page navigation on a Xamarin.Forms NavigationPage. Closing the application's
 * main page is refused. A recursive-pop hint is carried out by quietly removing the pages beneath
 * the top one and then popping the top with a single transition. Every hint, including the pop
 * hint, is then passed to the base presenter.
 */
using System.Threading.Tasks;
using MvvmCross.Forms.Presenters;
using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.Presenters.Hints;
using MvvmCross.ViewModels;
using Xamarin.Forms;

namespace Selsavia
{
    public class CustomMvxFormsPagePresenter : MvxFormsPagePresenter
    {
        public CustomMvxFormsPagePresenter(IMvxFormsViewPresenter platformPresenter) : base(platformPresenter)
        {
        }

        public async Task<bool> CloseMultiple(int numberToClose, bool animated)
        {
            return true;
        }

        protected override async Task<bool> ClosePage(Page rootPage, Page page,
                        MvxPagePresentationAttribute attribute)
        {
            // Short-circuits: for the main page, false is returned and the base close never runs.
            return page != Xamarin.Forms.Application.Current.MainPage && await base.ClosePage(rootPage, page, attribute);
        }

        public override async Task<bool> ChangePresentation(MvxPresentationHint hint)
        {
            var rootPage = GetPageOfType<NavigationPage>(null);
            var navigation = rootPage?.Navigation;
            // With no NavigationPage found, the hint is dropped and the base presenter is not
            // called.
            if (navigation == null)
                return true;

            if (hint is MvxPopRecursivePresentationHint popsToBegin)
            {
                var poppingCount = popsToBegin.LevelsDeep;
                // Clamped to the stack size. For example, stack [A,B,C,D] with LevelsDeep 3
                // removes C, then B, leaving [A,D], and the pop leaves [A].
                if (poppingCount > navigation.NavigationStack.Count)
                {
                    poppingCount = navigation.NavigationStack.Count;
                }
                if (poppingCount > 1)
                {
                    for (var i = 1; i < poppingCount; i++)
                    {
                        navigation.RemovePage(navigation.NavigationStack[navigation.NavigationStack.Count - 2]);
                    }
                }
                await navigation.PopAsync(popsToBegin.Animated);
            }

            return await base.ChangePresentation(hint);
        }

    }
}
