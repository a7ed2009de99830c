/*
 * Shows the welcome screen for at least two seconds while a sign-in attempt runs, then hands over
 * to the home page. When a logged user is stored locally, it tries an automatic cloud login;
 * otherwise it marks the session as a guest. Both paths raise the loading flags first.
 * ViewAppeared then waits for the timer and the login together before calling ShowHome.
 */
using System;
using System.Threading.Tasks;
using Selsavia.Core.Interfaces;
using Selsavia.Core.Messages;
using Microsoft.AppCenter.Analytics;
using Microsoft.WindowsAzure.MobileServices;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;


namespace Selsavia.Core.ViewModels.Pages
{
    public class WelcomeViewModel : MvxNavigationViewModel
    {
        private IMvxMessenger _mvxMessenger;
        private ILanguageConverter _languageConverter;
        private ILocalPropertiesService _localPropertiesService;
        private ICloudService _cloudService;
        private INavigationController _navigationController;
        private IBibleRepo _bibleRepo;
        private ICheckPermission _checkPermissionService;
        private bool _signingIn;
        private bool _isLoggingIn;
        private string _loadingText;
        private bool _signAsGuest;
        public bool SigningIn
        {
            // Reads false while a login is running, so setting both flags to true, as ViewAppeared
            // does, still leaves SigningIn false.
            get => _signingIn && !_isLoggingIn;
            set
            {
                SetProperty(ref _signingIn, value);
            }
        }

        public bool IsLoggingIn
        {

            get => _isLoggingIn;

            set
            {
                SetProperty(ref _isLoggingIn, value);
                // SigningIn depends on this flag, so its change is raised here too.
                RaisePropertyChanged(() => SigningIn);
            }
        }

        public string LoadingText
        {
            get
            {
                return _loadingText;
            }
            set
            {
                SetProperty(ref _loadingText, value);
            }
        }

        public WelcomeViewModel(ICloudService cloudService, ILocalPropertiesService localPropertiesService, ILanguageConverter languageConverter, IMvxMessenger mvxMessenger, INavigationController navigationController, IMvxLogProvider logProvider, IMvxNavigationService navigationService, IBibleRepo bibleRepo, IGetPlatformService getPlatformService) : base(logProvider, navigationService)
        {
            this._languageConverter = languageConverter;
            this._mvxMessenger = mvxMessenger;
            this._localPropertiesService = localPropertiesService;
            this._cloudService = cloudService;
            this._navigationController = navigationController;
            this._bibleRepo = bibleRepo;
            // The loading text is localized once, at construction.
            LoadingText = _languageConverter.Convert("lblAugUpdateGetReady");
        }

        private async Task AutomaticLogin()
        {
            // Exceptions from the login are swallowed, so the task always completes and
            // ViewAppeared still reaches ShowHome.
            try
            {
                MobileServiceUser mUser = null;
                await _cloudService.LoginAsync();
                if (mUser == null || _cloudService.LoggedUser == null)
                {
                    _signAsGuest = true;
                }
            }
            catch (Exception)
            {
            }
        }

        public override async void ViewAppeared()
        {
            base.ViewAppeared();
            // Started before the login so that the two-second minimum overlaps the login instead
            // of adding to it.
            var timerTask = Task.Delay(2000);
            Task tryLoginTask;

            if (_localPropertiesService.IsLoggedUser())
            {
                SigningIn = true;
                IsLoggingIn = true;
                tryLoginTask = AutomaticLogin();
            }
            else
            {
                _signAsGuest = true;
                SigningIn = true;
                IsLoggingIn = true;
                // An already completed task lets the WhenAll below wait on the timer alone.
                tryLoginTask = Task.FromResult(string.Empty);
            }
            
            // Home is shown only when both the delay and the login attempt have finished, so a
            // slow login stretches the wait past two seconds.
            await Task.WhenAll(timerTask, tryLoginTask);
            _navigationController.ShowHome();
        }

        public override Task Initialize()
        {
            return base.Initialize();
        }
    }
}
