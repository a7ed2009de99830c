/*
 * Configures MvvmCross for the Android Forms app. InitializeFirstChance fills the IoC container
 * with the platform services that shared code resolves. CreateLogProvider routes logging through
 * Serilog to the Android log. The Forms page presenter is replaced with a custom one that is also
 * registered for injection, and FormsApplication sets the CollectionView flag before Xamarin.Forms
 * starts.
 */
using Android.Content;
using Selsavia.Audio;
using Selsavia.Core.Interfaces;
using Selsavia.Droid.Audio;
using Selsavia.Repositories;
using Xamarin.Auth;
using MvvmCross.IoC;
using MvvmCross.Logging;
using MvvmCross.Forms.Platforms.Android.Core;
using MvvmCross.Platforms.Android.Presenters;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.ViewModels;
using MvvmCross.Forms.Presenters;
using Xamarin.Forms.Platform.Android;
using Serilog;
using Selsavia.Droid.Notifications;
using Selsavia.Core.Services;
using Selsavia.Core.Repositories;
using Selsavia.Services;
using Selsavia.Droid.Services;
using Selsavia.Converters;
using Selsavia.Interfaces;
using MvvmCross;
using MvvmCross.Navigation;
using Selsavia.Droid;
using AndroidResource = global::Android.Resource;
using Serilog.Events;
using MvvmCross.Plugin.Messenger;
using MvvmCross.Base;

namespace Selsavia.Droid
{
    public class Setup : MvxFormsAndroidSetup<Core.App, App>
    {
        protected override void InitializeFirstChance()
        {
            base.InitializeFirstChance();
            // RegisterType yields a new player on every resolve. The lazy singletons below are
            // built once, on first resolve, and then shared by all callers.
            Mvx.IoCProvider.RegisterType<ISimpleAudioPlayer, SimpleAudioPlayerImplementation>();

            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IGoogleAuthRepository, GoogleAuthRepository>();

            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IFacebookAuthRepository, FacebookAuthRepository>();

            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<ILanguageConverter, LanguageConverter>();

            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IWebNavigationService, WebNavigationService>();

            // Registered through a factory lambda, so the container calls this code instead of
            // choosing a GetPlatformService constructor itself.
            Mvx.IoCProvider.RegisterSingleton<IGetPlatformService>(() =>
            {
                return new GetPlatformService();
            });

            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IBlobStorageRepo, BlobStorageRepo>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IRecordedVideoRepo, RecordedVideoRepo>();

            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<ILocalPropertiesService, LocalPropertiesService>();

            // Init sets up the token store that every ILoginProvider call uses.
            Mvx.IoCProvider.RegisterSingleton<ILoginProvider>(() =>
            {
                var loginProvider = new DroidLoginProvider();
                loginProvider.Init(global::Android.App.Application.Context);
                return loginProvider;
            });
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IAudioService, DroidAudioService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IShareService, ShareService>();

            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IBibleRepo, BibleRepo>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IBibleCacheRepo, BibleCacheRepo>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<ICheckPermission, CheckPermission>();

            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<ILongRunningTaskService, LongRunningTaskService>();

            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IMemoryService, MemoryService>();

            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<INotificationManager, NotificationManager>();

            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IDeviceSizes, DeviceSizes>();

            // Firebase
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IFirebaseAnalyticsService, FirebaseAnalyticsService>();

            // SplashScreen.InitializationComplete may already have created the instance, and this
            // check keeps a single shared object. That way the processor SplashScreen signals with
            // MustWaitForStartup and AppHasStarted is the same one the container returns for
            // IExternalActionProcessor.
            if (ExternalActionProcessorAndroid.Instance == null)
            {
                ExternalActionProcessorAndroid.Instance = new ExternalActionProcessorAndroid();
            }
            Mvx.IoCProvider.RegisterSingleton<IExternalActionProcessor>(() =>
            {
                return ExternalActionProcessorAndroid.Instance;
            });

        }

        /// <summary>
        /// Selects Serilog as the MvvmCross logging backend; CreateLogProvider below configures the
        /// Serilog side.
        /// </summary>
        public override MvxLogProviderType GetDefaultLogProviderType() => MvxLogProviderType.Serilog;

        protected override IMvxLogProvider CreateLogProvider()
        {
            // The global Serilog logger is set before the base call builds the provider chosen
            // above. It writes Debug and higher levels to the Android log.
            Log.Logger = new LoggerConfiguration()
                .MinimumLevel.Debug()
                .WriteTo.AndroidLog()
                .CreateLogger();
            return base.CreateLogProvider();
        }

        protected override IMvxFormsPagePresenter CreateFormsPagePresenter(IMvxFormsViewPresenter viewPresenter)
        {
            var presenter = new CustomMvxFormsPagePresenter(viewPresenter);
            // Registering this same instance lets other code resolve the presenter MvvmCross
            // actually uses, rather than getting a new one.
            Mvx.IoCProvider.RegisterSingleton<IMvxFormsPagePresenter>(presenter);
            return presenter;
        }

        public override Xamarin.Forms.Application FormsApplication
        {
            get
            {
                // Xamarin.Forms takes flags only before it is initialized, so the call is skipped
                // once Forms is running. SplashScreen's constructor sets the same flag earlier.
                if (!Xamarin.Forms.Forms.IsInitialized)
                {
                    Xamarin.Forms.Forms.SetFlags("CollectionView_Experimental");
                }

                return base.FormsApplication;
            }
        }
    }
}
