/*
 * Turns app-level navigation requests into MvvmCross calls, so view models can move between
 * screens without touching the navigation service. Most routes are a single generic Navigate call.
 * Web routes resolve IWebNavigationService from the IoC container on each call. The registration
 * routes build their view models by hand, resolving dependencies from the container and passing
 * this controller in. Closing goes through presentation hints or Close calls. Several routes
 * swallow any exception, so a thrown error does not reach the caller.
 */
using System;
using System.Threading.Tasks;
using Selsavia.Core.Interfaces;
using Selsavia.Core.Messages;
using Selsavia.Core.Models;
using Selsavia.CommonDatas.Enums;
using Selsavia.Core.ViewModels.Pages;
using Selsavia.Core.ViewModels.Pages.Registration;
using MvvmCross;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.Presenters.Hints;
using MvvmCross.ViewModels;
using static Selsavia.Core.ViewModels.ObjectLogExtensions;

namespace Selsavia.Core.Navigation
{
    public class NavigationController : INavigationController
    {
        private IMvxNavigationService _navigationService;
        private ICheckPermission _checkPermission;

        /// <summary>
        /// Only the navigation service and the permission checker are kept; everything else a route
        /// needs is resolved from Mvx.IoCProvider when that route runs.
        /// </summary>
        public NavigationController(IMvxApplication application, IMvxNavigationService navigationService, ICheckPermission checkPermission)
        {
            _navigationService = navigationService;
            _checkPermission = checkPermission;
        }

        public void ShowLogin()
        {
            _navigationService.Navigate<LoginViewModel>();
        }

        public void ShowSignup()
        {
            _navigationService.Navigate<RegBiblePreferencesViewModel>();
        }

        public void GoToChangeNotifications()
        {
            _navigationService.Navigate<EditNotificationsViewModel>();
        }

        public void GoToEditProfile()
        {
            _navigationService.Navigate<EditProfileViewModel>();
        }

        public void GoToEditAppLanguage()
        {
            _navigationService.Navigate<EditAppLangViewModel>();
        }

        public void GoToEditBibleVersion()
        {
            _navigationService.Navigate<EditBibleVersionViewModel>();
        }

        public void GoToEditContactPreference()
        {
            _navigationService.Navigate<EditContactPreferenceViewModel>();
        }

        public void ChangePassword()
        {
            _navigationService.Navigate<PasswordViewModel>();
        }

        public void GoToDownloadPage(VideoDetail video)
        {
            // The video is handed to DownloadViewModel as its navigation parameter.
            _navigationService.Navigate<DownloadViewModel, VideoDetail>(video);
        }

        public void GoToWebsite()
        {
            // The web navigation service is looked up on each call rather than injected, so every
            // web route resolves it afresh.
            var navService = Mvx.IoCProvider.Resolve<IWebNavigationService>();
            navService.Navigate("https://www.videoverse.example/");
        }

        public void PlayVideo()
        {
            var navService = Mvx.IoCProvider.Resolve<IWebNavigationService>();
            // Same site as GoToWebsite, with a fragment appended to the address.
            navService.Navigate("https://www.videoverse.example/#2");
        }

        public void GoToBibleOnWeb(string url)
        {
            var navService = Mvx.IoCProvider.Resolve<IWebNavigationService>();
            navService.Navigate(url);
        }

        public void CompleteProfileCreation(User user)
        {
            var bibleRepo = Mvx.IoCProvider.Resolve<IBibleRepo>();
            var cloudService = Mvx.IoCProvider.Resolve<ICloudService>();
            var localPropertyService = Mvx.IoCProvider.Resolve<ILocalPropertiesService>();
            var logProvider = Mvx.IoCProvider.Resolve<IMvxLogProvider>();

            // The view model is built directly instead of through Navigate<T>, so the given user
            // can be passed to its constructor. It also receives dependencies resolved from the
            // container and this controller as its navigation controller.
            _navigationService.Navigate(new RegBiblePreferencesViewModel(bibleRepo, cloudService, localPropertyService, this, logProvider, _navigationService, user));
        }

        public void GoToUserProfileCreation(string countryCode, string appLang, string bibleCode, User socialUser = null)
        {
            // Any exception while resolving services or navigating is swallowed, so the caller
            // gets no signal that the step did not open.
            try
            {
                // The three codes travel in an MvxBundle under the keys countryCode,
                // appLanguageCode and bibleId; a receiver reading a renamed key would no longer
                // find the value.
                var bundle = new MvxBundle();
                bundle.Data["countryCode"] = countryCode;
                bundle.Data["appLanguageCode"] = appLang;
                bundle.Data["bibleId"] = bibleCode;
                var notify = Mvx.IoCProvider.Resolve<INotificationManager>();
                var cloudService = Mvx.IoCProvider.Resolve<ICloudService>();
                var languageConverter = Mvx.IoCProvider.Resolve<ILanguageConverter>();
                var localPropertyService = Mvx.IoCProvider.Resolve<ILocalPropertiesService>();
                var logProvider = Mvx.IoCProvider.Resolve<IMvxLogProvider>();
                // socialUser defaults to null for an ordinary sign-up and is passed straight
                // through to the view model.
                _navigationService.Navigate(new RegUserPreferencesViewModel(bundle, notify, languageConverter, cloudService, localPropertyService, this, logProvider, _navigationService, socialUser));
            }
            catch (Exception) { }
        }

        public void ShowHome()
        {
            try
            {
                _navigationService.Navigate<HomeViewModel>();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Unlike the other routes, this returns a Task so callers can await the permission check.
        /// The recording screen opens only when Check returns true, and both outcomes are logged as
        /// events.
        /// </summary>
        public async Task ShowRecord()
        {
            try
            {
                this.LogEvent("PassageViewStartRecordingButtonPressed");
                var permission = await _checkPermission.Check();
                if (permission)
                {
                    this.LogEvent("StartRecordingPermissionsPassed");
                    await _navigationService.Navigate<RecordViewModel>();
                }
                else
                {
                    this.LogEvent("StartRecordingPermissionsFailed");
                }
            }
            catch (Exception)
            {
            }
        }

        public void ShowReview(RecordedVideo recordedVideo)
        {
            try
            {
                _navigationService.Navigate<ReviewViewModel, RecordedVideo>(recordedVideo);
            }
            catch (Exception) { }
        }

        public void GoToNewCommunityGroup()
        {
            _navigationService.Navigate<CommunityGroupCreateViewModel>();
        }

        /// <summary>
        /// Pops pagesToClose pages in one presentation change; for example, 2 returns to the page
        /// two levels below the current one.
        /// </summary>
        public void CloseMultiple(int pagesToClose, bool animated)
        {
            var hint = new MvxPopRecursivePresentationHint(pagesToClose, animated);
            _navigationService.ChangePresentation(hint);
        }

        public void CloseToRoot(bool animated)
        {
            // Pops back to the first page of the navigation stack.
            var hint = new MvxPopToRootPresentationHint(animated);
            _navigationService.ChangePresentation(hint);
        }

        public void Close<T>() where T : MvxViewModel
        {
            _navigationService.Close<T>(null, default(T));
        }

        public void Close(MvxViewModel viewModel)
        {
            _navigationService.Close(viewModel);
        }

        private void ShowWelcomePage()
        {
            _navigationService.Navigate<WelcomeViewModel>();
        }

        /// <summary>
        /// The current HomeViewModel instance is closed first and a new home page is then opened,
        /// so the home screen is rebuilt rather than reused.
        /// </summary>
        public void ResetStart()
        {
            _navigationService.Close(HomeViewModel.Instance);
            ShowHome();
        }
    }
}
