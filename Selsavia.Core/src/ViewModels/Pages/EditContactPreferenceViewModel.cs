/*
 * Edits whether the signed-in user allows contact, starting from the user's stored
 * IsContactEnabled value and writing the toggle back to the cloud user record on save.
 */
using System;
using System.Text;
using Selsavia.Core.Interfaces;
using Selsavia.Core.ViewModels.Cells;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;

namespace Selsavia.Core.ViewModels.Pages
{
    public class EditContactPreferenceViewModel : BaseViewModel
    {
        private readonly ILanguageConverter _languageConverter;

        private bool _isContactEnabled = true;
        public bool IsContactEnabled
        {
            get => this._isContactEnabled;
            set => this.SetProperty(ref this._isContactEnabled, value);
        }

        private bool _thereIsAnError;
        public bool ThereIsAnError
        {
            get => this._thereIsAnError;
            set => this.SetProperty(ref this._thereIsAnError, value);
        }

        private string _errorText = "";
        public string ErrorText
        {
            get => this._errorText;
            set { this.SetProperty(ref this._errorText, value); }
        }

        public override string AnalyticsScreenName => "EditContactPreference";

        public IMvxCommand ResetPassCommand { get; set; }
        public IMvxCommand SaveChangesCommand { get; set; }

        public EditContactPreferenceViewModel(ILanguageConverter languageConverter, ICloudService cloudService, INavigationController nav, IMvxLogProvider logProvider, IMvxNavigationService navigationService) : base(cloudService, nav, logProvider, navigationService)
        {
            this._languageConverter = languageConverter;

            // LoggedUser is read during construction, so this page needs a signed-in user to
            // exist.
            this.IsContactEnabled = _cloudService.LoggedUser.IsContactEnabled;

            this.SaveChangesCommand = new MvxCommand(SaveChanges);
        }

        /// <summary>
        /// Copies the toggle into LoggedUser, pushes the whole user record to the cloud table, and
        /// closes on success. On failure the error is tracked, the generic error text is shown and
        /// the page stays open; the in-memory user already holds the new value by then. The loading
        /// popup shown at the start is hidden afterwards on both paths.
        /// </summary>
        public async void SaveChanges()
        {
            IMvxMessenger _messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
            this.ThereIsAnError = false;

            try
            {
                _messenger.Publish(new Messages.LoadingPopupMessage(this) { ShowIt = true });

                _cloudService.LoggedUser.IsContactEnabled = this.IsContactEnabled;
                await _cloudService.GetTable<Models.User>().UpdateItemAsync(_cloudService.LoggedUser);

                Close();
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                ThereIsAnError = true;
                ErrorText = _languageConverter.Convert("_genericRegError");
            }

            _messenger.Publish(new Messages.LoadingPopupMessage(this) { ShowIt = false });
        }
    }
}
