/*
 * Replaces this page with a community group video wall when its view model reports that it has
 * finished. The constructor subscribes to CloseMessage on the main thread. The handler checks the
 * sender, builds a CommunityGroupVideoWallViewModel for that sender's CommunityGroup from services
 * resolved through the IoC container, and binds it to a new CommunityGroupVideoWallPage. That page
 * is placed under this one in the navigation stack and this page is popped, so the user lands on
 * the wall rather than on the page that opened this one.
 */
using Selsavia.Core.Interfaces;
using Selsavia.Core.Interfaces.SyncRepositories;
using Selsavia.Core.Messages;
using Selsavia.Core.ViewModels;
using Selsavia.Core.ViewModels.Pages;
using MvvmCross;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Xamarin.Forms.Xaml;

namespace Selsavia.Views.Pages.Tabs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CommunityGroupAddMembersPage : BasePage
    {
        /// <summary>
        /// Kept in a field because MvvmCross messenger subscriptions are weak by default and end
        /// once their token is collected.
        /// </summary>
        private readonly MvxSubscriptionToken _closeMessageToken;
        private IMvxMessenger _messenger;

        public CommunityGroupAddMembersPage()
        {
            InitializeComponent();

            _messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
            // SubscribeOnMainThread runs the handler on the UI thread, which the Navigation calls
            // in the handler need.
            _closeMessageToken =
                _messenger.SubscribeOnMainThread<CloseMessage>(OnCloseMessage);
        }

        private void OnCloseMessage(CloseMessage obj)
        {
            // Compares exact types, so CloseMessages from any other sender, subclasses included,
            // are ignored.
            if ((obj.Sender).GetType() == typeof(CommunityGroupAddMembersViewModel))
            {
                var nav = Mvx.IoCProvider.Resolve<INavigationController>();
                var navService = Mvx.IoCProvider.Resolve<IMvxNavigationService>();
                var cloudService = Mvx.IoCProvider.Resolve<ICloudService>();
                var messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
                var logger = Mvx.IoCProvider.Resolve<IMvxLogProvider>();
                var likeRepo = Mvx.IoCProvider.Resolve<ILikeRepository>();
                var localProp = Mvx.IoCProvider.Resolve<ILocalPropertiesService>();
                var recordedVideoRepo = Mvx.IoCProvider.Resolve<IRecordedVideoRepo>();
                var bibleRepo = Mvx.IoCProvider.Resolve<IBibleRepo>();
                var memory = Mvx.IoCProvider.Resolve<IMemoryService>();
                var videoRepo = Mvx.IoCProvider.Resolve<IVideoRepo>();
                var langConv = Mvx.IoCProvider.Resolve<ILanguageConverter>();
                var commGroupRepo = Mvx.IoCProvider.Resolve<ICommunityGroupRepo>();
                var commGroupVM = new CommunityGroupVideoWallViewModel(
                    new CommunityGroupViewModel(
                        ((CommunityGroupAddMembersViewModel)obj.Sender).CommunityGroup,
                        cloudService,
                        langConv),
                    likeRepo,
                    cloudService,
                    localProp,
                    nav,
                    logger,
                    navService,
                    recordedVideoRepo,
                    messenger,
                    bibleRepo,
                    memory,
                    videoRepo,
                    langConv,
                    commGroupRepo);
                var page = new CommunityGroupVideoWallPage();
                page.BindingContext = new MvxBindingContext(commGroupVM);
                // The insertion must come before the pop, because once this page leaves the stack
                // it can no longer be the anchor for InsertPageBefore.
                Navigation.InsertPageBefore(page, this);
                Back(null, null);
            }
        }

        /// <summary>
        /// Pops only this page. The arguments are unused, so the close handler passes nulls.
        /// </summary>
        protected override async void Back(object sender, System.EventArgs e)
        {
            await Navigation.PopAsync();
        }
    }
}
