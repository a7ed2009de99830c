using MvvmCross;
using MvvmCross.IoC;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Selsavia.Core.Interfaces;
using Selsavia.Core.Interfaces.SyncRepositories;
using Selsavia.Core.Navigation;
using Selsavia.Core.Repositories;
using Selsavia.Core.Repositories.Sync;
using Selsavia.Core.Services;
using Selsavia.Core.ViewModels;
using Selsavia.Core.ViewModels.Pages;

namespace Selsavia.Core
{
    /// <summary>
    /// Registers the shared services the platform setup does not, and the app start.
    /// </summary>
    public class App : MvxApplication
    {
        public override void Initialize()
        {
            var ioc = Mvx.IoCProvider;
            ioc.LazyConstructAndRegisterSingleton<ILoginWithService, LoginWithService>();
            ioc.LazyConstructAndRegisterSingleton<ICloudService, AzureCloudService>();
            ioc.LazyConstructAndRegisterSingleton<INavigationController, NavigationController>();
            ioc.LazyConstructAndRegisterSingleton<ICommunityGroupRepo, CommunityGroupRepo>();
            ioc.LazyConstructAndRegisterSingleton<ILikeRepository, LikeRepository>();
            ioc.LazyConstructAndRegisterSingleton<IUserActivityRepository, UserActivityRepository>();
            ioc.LazyConstructAndRegisterSingleton<IVideoRepo, VideoRepo>();
            ioc.LazyConstructAndRegisterSingleton<IVideoDownloadRepo, VideoDownloadRepo>();
            ioc.LazyConstructAndRegisterSingleton<IBibleGlobalizationManager, BibleGlobalizationManager>();

            // Chosen when the app starts, once the stored settings can be read: the wizard until a
            // Bible has been picked, the welcome screen after that.
            ioc.RegisterSingleton<IMvxAppStart>(() =>
            {
                var navigationService = Mvx.IoCProvider.Resolve<IMvxNavigationService>();
                if (Mvx.IoCProvider.Resolve<ILocalPropertiesService>().IsThereBibleSelected())
                {
                    return new CustomMvxAppStart<WelcomeViewModel>(this, navigationService);
                }
                return new CustomMvxAppStart<WizardViewModel>(this, navigationService);
            });
        }
    }
}
