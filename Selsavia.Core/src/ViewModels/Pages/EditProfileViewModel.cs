/*
 * Edits the logged-in user's first name, surname, username and email, starting from the values
 * copied out of LoggedUser in the constructor. SaveChanges validates all four fields and sets one
 * IsXValid flag per field for the view to show. Email and username must also be well formed and
 * not already used by another user, which is checked by querying the users table. Only when every
 * flag is true are the values copied back to LoggedUser, the record updated on the server and the
 * page closed. Exceptions are tracked and shown as a localized generic error. ResetPassCommand
 * hands off to the password-change navigation.
 */
using System;
using System.Linq;
using System.Net.Mail;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Selsavia.Core.Interfaces;
using Selsavia.Core.Messages;
using Selsavia.Core.Models;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;


namespace Selsavia.Core.ViewModels.Pages
{
    public class EditProfileViewModel : BaseViewModel
    {
        ILanguageConverter _languageConverter;

        string _firstName;
        public string FirstName
        {
            get { return _firstName; }
            set { SetProperty(ref _firstName, value); }
        }

        bool _isfirstNameValid = true;
        public bool IsFirstNameValid
        {
            get { return _isfirstNameValid; }
            set { SetProperty(ref _isfirstNameValid, value); }
        }

        string _surname;
        public string Surname
        {
            get { return _surname; }
            set { SetProperty(ref _surname, value); }
        }

        bool _isSurnameValid = true;
        public bool IsSurnameValid
        {
            get { return _isSurnameValid; }
            set { SetProperty(ref _isSurnameValid, value); }
        }

        string _username;
        public string Username
        {
            get { return _username; }
            set { SetProperty(ref _username, value); }
        }

        bool _isUsernameValid = true;
        public bool IsUsernameValid
        {
            get { return _isUsernameValid; }
            set { SetProperty(ref _isUsernameValid, value); }
        }

        string _email;
        public string Email
        {
            get { return _email; }
            set { SetProperty(ref _email, value); }
        }

        bool _isEmailValid = true;
        public bool IsEmailValid
        {
            get { return _isEmailValid; }
            set { SetProperty(ref _isEmailValid, value); }
        }

        /// <summary>
        /// True whenever LoggedUser carries a non-empty B2CId.
        /// </summary>
        public bool IsUserLoggedInWithB2C => !string.IsNullOrEmpty(_cloudService.LoggedUser.B2CId);

        bool _thereIsAnError = false;
        public bool ThereIsAnError
        {
            get { return _thereIsAnError; }
            set { SetProperty(ref _thereIsAnError, value); }
        }

        string _errorText = "";
        public string ErrorText
        {
            get { return _errorText; }
            set { SetProperty(ref _errorText, value); }
        }
        public override string AnalyticsScreenName => "EditProfile";

        public IMvxCommand ResetPassCommand { get; set; }
        public IMvxCommand SaveChangesCommand { get; set; }

        public EditProfileViewModel(ILanguageConverter languageConverter, ICloudService cloudService, INavigationController nav, IMvxLogProvider logProvider, IMvxNavigationService navigationService) : base(cloudService, nav, logProvider, navigationService)
        {
            _languageConverter = languageConverter;
            FirstName = _cloudService.LoggedUser.FirstName;
            Surname = _cloudService.LoggedUser.Surname;
            Username = _cloudService.LoggedUser.Username;
            Email = _cloudService.LoggedUser.Email;
            ResetPassCommand = new MvxCommand(ResetPassword);
            SaveChangesCommand = new MvxCommand(SaveChanges);
        }

        public async Task<bool> CheckIfUserExists()
        {
            // Filters on the server by username, then drops the logged-in user's own row, so
            // keeping the current username does not count as a clash.
            var usersWithNameList = (from x in await _cloudService.GetTable<User>().ReadItemsAsyncWhere(u => u.Username == Username) where (x.Id != _cloudService.LoggedUser.Id) select x).ToList();
            return usersWithNameList.Count > 0;
        }

        public async Task<bool> CheckIfEmailExists()
        {
            // Same pattern as CheckIfUserExists, keyed on Email; the user's own record is
            // excluded.
            var usersWithEmailList = (from x in await _cloudService.GetTable<User>().ReadItemsAsyncWhere(u => u.Email == Email) where (x.Id != _cloudService.LoggedUser.Id) select x).ToList();
            return usersWithEmailList.Count > 0;
        }

        public bool CheckIfUsernameValid()
        {
            var username = Username;
            var valid = false;
            try
            {
                // Needs at least two characters, letters and digits only, with single "_", "-" or
                // space separators that have at least two letters or digits on each side: "ab_cd"
                // passes, while "a_b", "ab__cd" and "x" fail. A match taking longer than 250 ms
                // counts as invalid.
                valid = Regex.IsMatch(username, "^[a-zA-Z0-9]+([a-zA-Z0-9](_|-| )[a-zA-Z0-9])*[a-zA-Z0-9]+$", RegexOptions.None, TimeSpan.FromMilliseconds(250));
            }
            catch (RegexMatchTimeoutException)
            {
                return false;
            }
            return valid;
        }

        public bool CheckIfEmailValid()
        {
            var email = Email;
            try
            {
                // Only the FormatException thrown for malformed text is caught; SaveChanges rules
                // out null or blank input first, since the constructor rejects those with an
                // argument exception instead.
                var addr = new System.Net.Mail.MailAddress(email);
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        public async void SaveChanges()
        {
            var _messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
            ThereIsAnError = false;
            try
            {
                _messenger.Publish(new LoadingPopupMessage(this) { ShowIt = true });

                // Short-circuit order keeps the network lookup last, so it runs only for
                // non-blank, well-formed emails; the username check below follows the same order.
                if (string.IsNullOrWhiteSpace(Email) || !CheckIfEmailValid() || await CheckIfEmailExists())
                {
                    IsEmailValid = false;
                }
                else
                {
                    IsEmailValid = true;
                }

                if (string.IsNullOrWhiteSpace(Username) || !CheckIfUsernameValid() || await CheckIfUserExists())
                {
                    IsUsernameValid = false;
                }
                else
                {
                    IsUsernameValid = true;
                }

                if (string.IsNullOrWhiteSpace(FirstName))
                {
                    IsFirstNameValid = false;
                }
                else
                {
                    IsFirstNameValid = true;
                }


                if (string.IsNullOrWhiteSpace(Surname))
                {
                    IsSurnameValid = false;
                }
                else
                {
                    IsSurnameValid = true;
                }

                // Every flag is computed before this test, so the view can mark all invalid fields
                // at once. When any field fails, nothing is saved and the page stays open without
                // an error message.
                if (IsUsernameValid && IsFirstNameValid && IsSurnameValid && IsEmailValid)
                {
                    _cloudService.LoggedUser.FirstName = FirstName;
                    _cloudService.LoggedUser.Surname = Surname;
                    _cloudService.LoggedUser.Username = Username;
                    _cloudService.LoggedUser.Email = Email;
                    await _cloudService.GetTable<Models.User>().UpdateItemAsync(_cloudService.LoggedUser);
                    Close();
                }
            }
            catch (Exception ex)
            {
                // Reports the exception to App Center Crashes before showing the generic error.
                Crashes.TrackError(ex);
                ThereIsAnError = true;
                ErrorText = _languageConverter.Convert("_genericRegError");
            }
            // Hides the popup on every path, including failed validation and exceptions.
            _messenger.Publish(new LoadingPopupMessage(this) { ShowIt = false });

        }

        public void ResetPassword()
        {
            // Password changes go through a separate page reached via the navigation controller.
            _navigationController.ChangePassword();
        }
    }
}
