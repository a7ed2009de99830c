/*
 * Reports the current analytics screen name to a Firebase analytics service resolved from the IoC
 * container whenever a tabbed page or one of its tabs appears. On Android the constructor sets a
 * flag that makes the first ViewAppeared call skip reporting. TabViewAppeared has no such check.
 * Any exception from resolving the service or reporting is passed to TrackError rather than
 * rethrown.
 */
using System;
using MvvmCross.ViewModels;
using Selsavia.Core.Interfaces;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross;

using Plugin.Media;
using Plugin.Connectivity;
using MvvmCross.Commands;
using Xamarin.Essentials;
using Selsavia.CommonDatas;
using static Microsoft.AppCenter.Crashes.Crashes;

namespace Selsavia.Core.ViewModels.Pages
{
    public class BaseTabbedViewModel : BaseViewModel
    {
    
        public BaseTabbedViewModel(ICloudService cloudService, INavigationController navigationController, IMvxLogProvider logProvider, IMvxNavigationService navigationService) :
    base(cloudService, navigationController, logProvider, navigationService)
        {
            if(DeviceInfo.Platform == DevicePlatform.Android)
            {
                IgnoreAnalyticsForFirstViewAppeared = true;
            }

        }

        /// <summary>
        /// The public setter lets callers turn the skip on or off before the next ViewAppeared
        /// call; on other platforms it starts false.
        /// </summary>
        public bool IgnoreAnalyticsForFirstViewAppeared { get; set; }

        public override void ViewAppeared()
        {
            try
            {
                if(IgnoreAnalyticsForFirstViewAppeared)
                {
                    // Clearing the flag before returning means only one appearance is skipped, and
                    // every later call reports the screen.
                    IgnoreAnalyticsForFirstViewAppeared = false;
                    return;
                }
                var fba = Mvx.IoCProvider.Resolve<IFirebaseAnalyticsService>();
                fba.SetCurrentScreen(AnalyticsScreenName);
            }
            catch(Exception ex)
            {
                TrackError(ex);
            }
        }

        public void TabViewAppeared()
        {
            try
            {
                var fba = Mvx.IoCProvider.Resolve<IFirebaseAnalyticsService>();
                fba.SetCurrentScreen(AnalyticsScreenName);
            }
            catch (Exception ex)
            {
                TrackError(ex);
            }
        }
    }
}
