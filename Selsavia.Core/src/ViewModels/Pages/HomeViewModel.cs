/*
 * Hosts the home screen's tabs. A command opens the home, video wall and profile tab view models
 * together, and ItemIndex tracks the selected tab, logging each change.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Selsavia.Core.ViewModels.Pages.Tabs;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace Selsavia.Core.ViewModels.Pages
{
    public class HomeViewModel : MvxNavigationViewModel
    {
        /// <summary>
        /// Holds the most recently constructed instance, since the constructor overwrites it each
        /// time.
        /// </summary>
        public static HomeViewModel Instance;

        private int _itemIndex;

        public IMvxAsyncCommand ShowInitialViewModelsCommand { get; private set; }

        public int ItemIndex
        {
            get { return _itemIndex; }
            set
            {
                // Equal values return early, so repeated assignments neither log nor raise a
                // change.
                if (_itemIndex == value)
                {
                    return;
                }

                _itemIndex = value;
                Log.Trace("Tab item changed to {0}", _itemIndex.ToString());
                RaisePropertyChanged(() => ItemIndex);
            }
        }

        public HomeViewModel(IMvxLogProvider logProvider, IMvxNavigationService navigationService) : base(logProvider, navigationService)
        {
            ShowInitialViewModelsCommand = new MvxAsyncCommand(ShowInitialViewModels);
            Instance = this;
        }

        private async Task ShowInitialViewModels()
        {
            // All three navigations start at once, and the task completes when every one has
            // finished.
            await Task.WhenAll(new List<Task>()
            {
                NavigationService.Navigate<HomeTabViewModel>(),
                NavigationService.Navigate<VideoWallTabViewModel>(),
                NavigationService.Navigate<ProfileTabViewModel>()
            });
        }
    }
}
