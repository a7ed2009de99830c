/*
 * Hosts the home screen's tabs and connects each tab page to its view model. The constructor
 * resolves shared services from the MvvmCross container, builds one view model per tab and wraps
 * it in an MvxBindingContext. It then listens for GoToHomePageTabMessage, so other code can switch
 * tabs by enum value. On first appearance it removes registration and login pages from the bottom
 * of the navigation stack and applies the static StartupTabRequested. Later appearances on Android
 * notify the visible video-wall or reading page.
 */
using Selsavia.Core.Interfaces;
using Selsavia.Core.Messages;
using Selsavia.Core.ViewModels.Pages;
using Selsavia.Core.ViewModels.Pages.Tabs;
using Selsavia.Views.Pages.Registration;
using Selsavia.Views.Pages.Tabs;
using Selsavia.Views.Pages.Tabs.Profile;
using Microsoft.AppCenter.Crashes;
using MvvmCross;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.Plugin.Messenger;
using Xamarin.Essentials;

namespace Selsavia.Views.Pages
{
    [MvxTabbedPagePresentation(TabbedPosition.Root, NoHistory = false, Animated = false)]
    public partial class HomePage
    {
        /// <summary>
        /// Holds the most recently constructed HomePage, and is set before anything else in the
        /// constructor runs.
        /// </summary>
        public static HomePage Instance { get; private set; }
        public VideoWallTabPage VideoWallTabPage { get => _videoWall; }

        /// <summary>
        /// Separates the one-time setup in OnAppearing from the work done when the page appears
        /// again.
        /// </summary>
        bool _firstTime = true;

        /// <summary>
        /// Read only on first appearance; its default, ReadingTab, leaves the initially selected
        /// tab in place.
        /// </summary>
        public static HomePageTabs StartupTabRequested;
        /// <summary>
        /// The MvvmCross messenger keeps only a weak reference to the handler by default, so this
        /// token must stay referenced for the tab-change subscription to stay alive.
        /// </summary>
        private readonly MvxSubscriptionToken _tabChangeRequestMessage;
        private IMvxMessenger _messenger;

        public HomePage()
        {
            Instance = this;
            FlowDirection = Device.FlowDirection;
            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);

            this.InitializeComponent();

            // These services come from the MvvmCross container rather than constructor injection,
            // because the XAML page is created without parameters.
            var navigationController = Mvx.IoCProvider.Resolve<INavigationController>();
            var localProperties = Mvx.IoCProvider.Resolve<ILocalPropertiesService>();
            var bibleRepo = Mvx.IoCProvider.Resolve<IBibleRepo>();
            var recordedVideoRepo = Mvx.IoCProvider.Resolve<IRecordedVideoRepo>();
            var communityGroupRepo = Mvx.IoCProvider.Resolve<ICommunityGroupRepo>();
            var logprovider = Mvx.IoCProvider.Resolve<MvvmCross.Logging.IMvxLogProvider>();
            var navigationService = Mvx.IoCProvider.Resolve<MvvmCross.Navigation.IMvxNavigationService>();
            _messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
            var languageConverter = Mvx.IoCProvider.Resolve<ILanguageConverter>();
            var cloudService = Mvx.IoCProvider.Resolve<ICloudService>();
            var memoryService = Mvx.IoCProvider.Resolve<IMemoryService>();
            var likeRepository = Mvx.IoCProvider.Resolve<Core.Interfaces.SyncRepositories.ILikeRepository>();
            var userActivityRepo = Mvx.IoCProvider.Resolve<Core.Interfaces.SyncRepositories.IUserActivityRepository>();
            var videoRepo = Mvx.IoCProvider.Resolve<IVideoRepo>();
            var getPlatformService = Mvx.IoCProvider.Resolve<IGetPlatformService>();

            // Each tab gets its view model through MvxBindingContext.DataContext, not as the
            // BindingContext itself; OnAppearing reads DataContext to reach it.
            _passage.BindingContext = new MvvmCross.Binding.BindingContext.MvxBindingContext()
            { DataContext = new HomeTabViewModel(languageConverter, cloudService, 
                bibleRepo, localProperties, navigationController, logprovider, navigationService, 
                _messenger, recordedVideoRepo) };

            _community.BindingContext = new MvvmCross.Binding.BindingContext.MvxBindingContext()
            { DataContext = new CommunityTabViewModel(languageConverter, cloudService, 
                bibleRepo, localProperties, navigationController, 
                logprovider, navigationService, userActivityRepo, _messenger, languageConverter, communityGroupRepo, getPlatformService) };

            _profile.BindingContext = new MvvmCross.Binding.BindingContext.MvxBindingContext()
            { DataContext = new ProfileTabViewModel(languageConverter, cloudService, 
                bibleRepo, localProperties, navigationController, 
                logprovider, navigationService, userActivityRepo, _messenger, languageConverter) };

            _videoWall.BindingContext = new MvvmCross.Binding.BindingContext.MvxBindingContext()
            { DataContext = new VideoWallTabViewModel(likeRepository, 
                cloudService, localProperties, navigationController, 
                logprovider, navigationService, recordedVideoRepo, _messenger, bibleRepo, memoryService, videoRepo, languageConverter) };

            // Handlers run on the main thread, because OnTabChangeRequested changes CurrentPage,
            // which is UI state.
            _tabChangeRequestMessage = _messenger.SubscribeOnMainThread<GoToHomePageTabMessage>(OnTabChangeRequested);

            // The handler is attached after all view models exist, so a tab switch never finds an
            // unbound page.
            CurrentPageChanged += HomePage_CurrentPageChanged;
        }

        private void HomePage_CurrentPageChanged(object sender, EventArgs e)
        {
            try
            {
                // On Android, TabViewAppeared is called only when the tab's top page has a
                // BaseTabbedViewModel directly as its BindingContext; otherwise the
                // null-conditional calls skip it.
                if (Device.RuntimePlatform == Device.Android)
                {
                    var viewModel = (CurrentPage as NavigationPage)?.CurrentPage?.BindingContext as BaseTabbedViewModel;
                    viewModel?.TabViewAppeared();
                }
            }
            catch (Exception ex)
            {
                // Any failure is reported to App Center and swallowed, so a tab switch never
                // crashes the app.
                Crashes.TrackError(ex);
                // skip
            }
        }

        private void OnTabChangeRequested(GoToHomePageTabMessage obj)
        {
            // Maps each enum value to the matching tab page; values outside the enum are ignored.
            switch (obj.TargetTab)
            {
                case HomePageTabs.ReadingTab:
                    NavigateToTab(_passage);
                    break;
                case HomePageTabs.CommunityTab:
                    NavigateToTab(_community);
                    break;
                case HomePageTabs.VideoWallTab:
                    NavigateToTab(VideoWallTabPage);
                    break;
                case HomePageTabs.ProfileTab:
                    NavigateToTab(_profile);
                    break;
                default:
                    // do nothing
                    break;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            
            if (_firstTime == true)
            {
                // Each call queues its check on the main thread, and the checks run in this order
                // against the stack as it stands then. For a stack of [WelcomePage, LoginPage,
                // HomePage], WelcomePage is removed first, LoginPage moves to index 0, the middle
                // checks fail, and the LoginPage check removes it, leaving [HomePage].
                RemovePageConditional<WelcomePage>(0);
                RemovePageConditional<WizardPage>(0);
                RemovePageConditional<EditAppLangPage>(0);
                RemovePageConditional<RegBiblePreferencesPage>(0);
                RemovePageConditional<RegUserPreferencesPage>(0);
                RemovePageConditional<LoginPage>(0);

                // Starting on ReadingTab needs no switch, because that tab is already the current
                // page.
                if(StartupTabRequested != HomePageTabs.ReadingTab)
                {
                    switch (StartupTabRequested)
                    {
                        case HomePageTabs.ReadingTab:
                            NavigateToTab(_passage);
                            break;
                        case HomePageTabs.CommunityTab:
                            NavigateToTab(_community);
                            break;
                        case HomePageTabs.VideoWallTab:
                            NavigateToTab(VideoWallTabPage);
                            break;
                        case HomePageTabs.ProfileTab:
                            NavigateToTab(_profile);
                            break;
                        default:
                            // do nothing
                            break;
                    }
                }

                // The same notification as HomePage_CurrentPageChanged, applied to the tab shown
                // at first appearance.
                if (Device.RuntimePlatform == Device.Android)
                {
                    var viewModel = (CurrentPage as NavigationPage)?.CurrentPage?.BindingContext as BaseTabbedViewModel;
                    viewModel?.TabViewAppeared();
                }

                _firstTime = false;
            }
            else
            {
                // When the page reappears on Android, only the page on top of the current tab's
                // navigation stack is notified. The video wall gets SetPageIsVisible and the
                // reading tab gets ViewAppeared; any other page is not notified.
                if (Device.RuntimePlatform == Device.Android)
                {
                    if ((CurrentPage as TabNavigationPage).CurrentPage is VideoWallTabPage)
                    {
                        var viewModel = (((CurrentPage as TabNavigationPage).CurrentPage as VideoWallTabPage).BindingContext as MvvmCross.Binding.BindingContext.MvxBindingContext).DataContext as VideoWallTabViewModel;
                        viewModel?.SetPageIsVisible();
                    }

                    if ((CurrentPage as TabNavigationPage).CurrentPage is HomeTabPage)
                    {
                        var viewModel = (((CurrentPage as TabNavigationPage).CurrentPage as HomeTabPage).BindingContext as MvvmCross.Binding.BindingContext.MvxBindingContext).DataContext as HomeTabViewModel;
                        viewModel?.ViewAppeared();
                    }
                }

            }
        }


        /// <summary>
        /// Only the type T is used, not the instance passed in. The first child whose
        /// TabNavigationPage root page is a T becomes current, and every child must be a
        /// TabNavigationPage, or the cast throws.
        /// </summary>
        public void NavigateToTab<T>(T tabPage)
        {
            var selectedTab = Children.FirstOrDefault(tab => ((TabNavigationPage)tab).RootPage is T);
            CurrentPage = selectedTab;
        }

        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();
        }

        public void GoToProfile() => NavigateToTab(_profile);

        /// <summary>
        /// Remove page only if at specific position in navigation stack and remove only if it is T type
        /// This method could be used for removing page from stacked pages
        /// For removing last page use 'Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count -1]);''
        /// </summary>
        /// <typeparam name="T">Type of page</typeparam>
        /// <param name="index">Index, non-negative integer as page index from the bottom of the stack.
        /// For ex. index is 0 - first element, 1 - second, 2 - third etc. Negative values are ignored.</param>
        public void RemovePageConditional<T>(int index)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // The checks run when the queued action executes, not when this method is called.
                // Requiring more than one page keeps at least one page on the stack.
                if (Navigation.NavigationStack.Count > 1 && index >= 0 && Navigation.NavigationStack[index] is T)
                {
                    Navigation.RemovePage(Navigation.NavigationStack[index]);
                }
            });
        }
    }
}
