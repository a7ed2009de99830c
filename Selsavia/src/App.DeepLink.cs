/*
 * Handles an invitation deep link: stores the invite id, waits for startup, then switches to the
 * community tab if one exists, otherwise records a startup tab.
 */
using Selsavia.Core;
using Selsavia.Core.Interfaces;
using Selsavia.Core.Messages;
using Selsavia.Interfaces;
using Selsavia.Resources;
using Selsavia.Services;
using Selsavia.Views;
using Selsavia.Views.Pages;
using Selsavia.Views.Pages.Tabs;
using FFImageLoading;
using FFImageLoading.Forms;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Forms.Core;
using MvvmCross.Localization;
using MvvmCross.Plugin.Messenger;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Selsavia
{
    public partial class App : MvxFormsApplication
    {
        private async Task HandleDeepLink(string inviteid)
        {
            var messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
            var communityRepo = Mvx.IoCProvider.Resolve<ICommunityGroupRepo>();
            var externalActionProcessor = Mvx.IoCProvider.Resolve<IExternalActionProcessor>();

            try
            {
                // Set before the startup wait, so the id is stored even if later steps throw.
                await communityRepo.SetInvitationCommunityGroupId(inviteid);

                await externalActionProcessor.WaitForAppStarted();
                // Finds a NavigationPage child whose root is a CommunityTabPage; yields null if
                // HomePage.Instance or its children are null.
                var tabPage = HomePage.Instance?.Children?.OfType<NavigationPage>()?.Select(n => n.RootPage)?.OfType<CommunityTabPage>()?.FirstOrDefault();
                if (tabPage != null)
                {
                    // UI navigation must run on the main thread.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        HomePage.Instance.NavigateToTab(tabPage);
                        messenger.Publish(new CloseMessage(new object(), true));
                    });
                }
                else
                {
                    // Otherwise More is recorded for HomePage to use as its startup tab.
                    HomePage.StartupTabRequested = HomePageTabs.More;
                }
            }
            catch (Exception ex)
            {
                // Failures are wrapped and reported to App Center rather than propagated.
                Microsoft.AppCenter.Crashes.Crashes.TrackError(new Exception("Exception processing Community Group Invitation deep link", ex));
            }
        }
    }
}
