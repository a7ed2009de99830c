/*
 * Provides the shared base for page view models: bindable title and top-bar image properties,
 * login-state flags read from the cloud service, a close command routed through the navigation
 * controller, and a screen-view report to Firebase analytics each time the view appears.
 * Subclasses override Close, AnalyticsScreenName and OnStartRecord to change these defaults.
 */
using System;
using Selsavia.Core.Interfaces;
using Selsavia.Core.Services;
using MvvmCross.Commands;
using MvvmCross.Exceptions;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Microsoft.AppCenter.Crashes;
using MvvmCross;

namespace Selsavia.Core.ViewModels.Pages
{
    public class BaseViewModel : MvxNavigationViewModel
    {
        protected INavigationController _navigationController;
        protected ICloudService _cloudService;
        public IMvxCommand CloseCommand { get; private set; }
        private string _mainTitle;
        private string _secondaryTitle;
        private string _topbarImageFileName;

        public string MainTitle
        {
            get => _mainTitle;
            set => SetProperty(ref _mainTitle, value);
        }

        public string SecondaryTitle
        {
            get => _secondaryTitle;
            set => SetProperty(ref _secondaryTitle, value);
        }

        public string TopBarSource
        {
            get => _topbarImageFileName;
            set => SetProperty(ref _topbarImageFileName, value);
        }

        /// <summary>
        /// Both flags are computed on every read from the cloud service's logged user, and nothing
        /// in this class raises a change notification for them.
        /// </summary>
        public bool IsUserLoggedIn => _cloudService.LoggedUser != null;
        public bool IsUserNotLoggedIn => _cloudService.LoggedUser == null;

        /// <summary>
        /// Falls back to the runtime type's full name when MainTitle is null, empty or whitespace.
        /// For example, a subclass with MainTitle "   " reports its namespace-qualified type name.
        /// </summary>
        public virtual String AnalyticsScreenName
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(MainTitle))
                    return this.MainTitle;

                return this.GetType().ToString();
            }
        }
        public BaseViewModel(ICloudService cloudService, INavigationController navigationController, IMvxLogProvider logProvider, IMvxNavigationService navigationService)
            : base(logProvider, navigationService)
        {
            this._navigationController = navigationController;
            this._cloudService = cloudService;
            // The commands are created in the base constructor, so they exist before any subclass
            // constructor body runs. CloseCommand calls the virtual Close, which runs the override
            // in a subclass.
            this.CloseCommand = new MvxCommand(this.Close);
            this.StartRecordCommand = new MvxCommand(this.OnStartRecord, this.CanStartRecord);
        }

        protected virtual void Close()
        {
            _navigationController.Close(this);
        }
        public override void ViewAppeared()
        {
            try
            {
                // Any failure is reported to App Center and swallowed, including failing to
                // resolve the analytics service from the IoC container, so base.ViewAppeared still
                // runs.
                Mvx.IoCProvider.Resolve<IFirebaseAnalyticsService>().SetCurrentScreen(this.AnalyticsScreenName);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }

            base.ViewAppeared();
        }

        private bool CanStartRecord()
        {
            // StartRecordCommand can always execute, but OnStartRecord does nothing unless a
            // subclass overrides it.
            return true;
        }

        protected virtual void OnStartRecord()
        {

        }
        public MvxCommand StartRecordCommand { get; set; }
    }
}
