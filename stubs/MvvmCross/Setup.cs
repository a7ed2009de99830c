// Stand-in for MvvmCross (not the real library): the setup sequence and the setup singleton.
using System;
using System.Threading.Tasks;
using MvvmCross.Base;
using MvvmCross.IoC;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.File;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;

namespace MvvmCross.Core
{
    /// <summary>
    /// Initialize runs: IoC, logging, InitializePlatformServices, InitializeFirstChance, plugins, the application and its
    /// Initialize, the presenter, InitializeLastChance.
    /// </summary>
    public abstract class MvxSetup
    {
        protected IMvxIoCProvider IoCProvider => Mvx.IoCProvider;

        public virtual void Initialize()
        {
            IoCProvider.RegisterSingleton(IoCProvider);
            IoCProvider.LazyConstructAndRegisterSingleton<IMvxNavigationService, MvxNavigationService>();
            var logProvider = CreateLogProvider();
            IoCProvider.RegisterSingleton(logProvider);
            MvxLog.Instance = logProvider.GetLogFor("Mvx");
            IoCProvider.RegisterSingleton(MvxLog.Instance);
            InitializePlatformServices();
            InitializeFirstChance();
            LoadPlugins();
            var application = CreateApp();
            IoCProvider.RegisterSingleton(application);
            application.Initialize();
            InitializePresenter();
            InitializeLastChance();
        }

        public virtual MvxLogProviderType GetDefaultLogProviderType() => MvxLogProviderType.Serilog;

        protected virtual IMvxLogProvider CreateLogProvider() => new MvxSerilogLogProvider();

        /// <summary>For the platform: its main-thread dispatcher and device services.</summary>
        protected virtual void InitializePlatformServices()
        {
        }

        protected virtual void InitializeFirstChance()
        {
        }

        protected virtual void LoadPlugins()
        {
            // This stub registers the messenger and a file store rooted at GetDataFolder directly,
            // where MvvmCross finds and loads the plugins that the app references.
            IoCProvider.RegisterSingleton<IMvxMessenger>(new MvxMessengerHub());
            var fileStore = new MvxFileStore(GetDataFolder());
            IoCProvider.RegisterSingleton<IMvxFileStore>(fileStore);
            IoCProvider.RegisterSingleton<IMvxFileStoreAsync>(fileStore);
        }

        protected virtual string GetDataFolder() => MvxFileStore.DefaultRootFolder;

        protected abstract IMvxApplication CreateApp();

        protected virtual void InitializePresenter()
        {
        }

        protected virtual void InitializeLastChance()
        {
        }

        /// <summary>Starts the registered IMvxAppStart unless it has already started.</summary>
        public virtual async Task StartAppAsync(object hint = null)
        {
            if (IoCProvider.TryResolve<IMvxAppStart>(out var appStart) && !appStart.IsStarted)
            {
                await appStart.StartAsync(hint);
            }
        }
    }

    public abstract class MvxSetup<TApplication> : MvxSetup where TApplication : class, IMvxApplication, new()
    {
        protected override IMvxApplication CreateApp() => new TApplication();
    }

    public class MvxSetupSingleton : MvxSingleton<MvxSetupSingleton>
    {
        private static readonly object _createLock = new object();
        private readonly object _initializeLock = new object();
        private bool _initialized;

        protected MvxSetupSingleton(MvxSetup setup)
        {
            Setup = setup;
        }

        public MvxSetup Setup { get; }

        public bool IsInitialized => _initialized;

        public static MvxSetupSingleton EnsureSingletonAvailable(Func<MvxSetup> createSetup)
        {
            lock (_createLock)
            {
                return Instance ?? new MvxSetupSingleton(createSetup());
            }
        }

        public static MvxSetupSingleton EnsureSingletonAvailable<TSetup>() where TSetup : MvxSetup, new()
        {
            return EnsureSingletonAvailable(() => new TSetup());
        }

        public TSetup PlatformSetup<TSetup>() where TSetup : class => Setup as TSetup;

        public void EnsureInitialized()
        {
            lock (_initializeLock)
            {
                if (_initialized)
                {
                    return;
                }
                _initialized = true;
                Setup.Initialize();
            }
        }
    }
}
