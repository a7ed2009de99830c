/*
 * Drives a two-step registration screen. Step one offers Google, Facebook or email sign-up. A
 * social sign-up whose provider ID has no User row yet, or a social user passed to the
 * constructor, moves to step two in social mode; AccountCreation moves there in email mode.
 * CompleteRegistration calls Register, which checks username and email uniqueness and then either
 * inserts the social user as a new User row or sends the bundle dictionary plus form fields to
 * SignUp and updates the new row's preferences. On success it logs in and then either restarts app
 * start when the selected language changed or closes the screen; on failure ErrorText and
 * ThereIsAnError show the problem.
 */
using Selsavia.Core.Interfaces;
using Selsavia.Core.Messages;
using Selsavia.Core.Models;
using Selsavia.Core.ViewModels.Cells;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using MvvmCross.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Microsoft.AppCenter.Crashes;

namespace Selsavia.Core.ViewModels.Pages.Registration
{
    public class RegUserPreferencesViewModel : BaseViewModel
    {
        ICloudService _cloudService;
        INotificationManager _notificationManager;
        ILanguageConverter _languageConverter;
        ILocalPropertiesService _localPropertiesService;

        /// <summary>
        /// Data dictionary from the navigation bundle. Register and ReadTerms read appLanguageCode,
        /// countryCode and bibleId from it. The email path writes firstName, surname, username,
        /// email and password into it and sends the whole dictionary to SignUp. A missing key makes
        /// the indexer throw.
        /// </summary>
        private IDictionary<string, string> _user;

        #region Properties && Commands

        public MvxCommand GoogleSignupCommand { get; private set; }
        public MvxCommand FacebookSignupCommand { get; private set; }
        public MvxCommand AccountCreationCommand { get; private set; }
        public MvxCommand<IDropDownItemViewModel> HourSelectedCommand { get; private set; }
        public MvxCommand ReadTermsCommand { get; private set; }
        public MvxCommand CompleteRegistrationCommand { get; private set; }

        /// <summary>
        /// FirstStep shows the choice of sign-up method and SecondStep the details form. Every
        /// transition in this class sets both, moving from step one to step two.
        /// </summary>
        bool _firstStep = true;
        public bool FirstStep
        {
            get
            {
                return _firstStep;
            }
            set
            {
                SetProperty(ref _firstStep, value);
            }
        }

        bool _secondStep = false;
        public bool SecondStep
        {
            get
            {
                return _secondStep;
            }
            set
            {
                SetProperty(ref _secondStep, value);
            }
        }

        /// <summary>
        /// True means step two creates an email account; false means it completes a social sign-up.
        /// The social paths set it false and AccountCreation sets it true.
        /// </summary>
        bool _creatingAccount = true;
        public bool CreatingAccount
        {
            get
            {
                return _creatingAccount;
            }
            set
            {
                SetProperty(ref _creatingAccount, value);
            }
        }

        string _firstName;
        public string FirstName
        {
            get
            {
                return _firstName;
            }
            set
            {
                SetProperty(ref _firstName, value);
            }
        }

        /// <summary>
        /// All validity flags start true. On the email path Register requires all six to be true,
        /// and it sets only IsUsernameValid itself, from the username lookup.
        /// </summary>
        bool _isfirstNameValid = true;
        public bool IsFirstNameValid
        {
            get
            {
                return _isfirstNameValid;
            }
            set
            {
                SetProperty(ref _isfirstNameValid, value);
            }
        }

        string _surname;
        public string Surname
        {
            get
            {
                return _surname;
            }
            set
            {
                SetProperty(ref _surname, value);
            }
        }

        bool _isSurnameValid = true;
        public bool IsSurnameValid
        {
            get
            {
                return _isSurnameValid;
            }
            set
            {
                SetProperty(ref _isSurnameValid, value);
            }
        }

        string _username;
        public string Username
        {
            get
            {
                return _username;
            }
            set
            {
                SetProperty(ref _username, value);
            }
        }

        bool _isUsernameValid = true;
        public bool IsUsernameValid
        {
            get
            {
                return _isUsernameValid;
            }
            set
            {
                SetProperty(ref _isUsernameValid, value);
            }
        }

        string _email;
        public string Email
        {
            get
            {
                return _email;
            }
            set
            {
                SetProperty(ref _email, value);
            }
        }

        bool _isEmailValid = true;
        public bool IsEmailValid
        {
            get
            {
                return _isEmailValid;
            }
            set
            {
                SetProperty(ref _isEmailValid, value);
            }
        }

        string _password;
        public string Password
        {
            get
            {
                return _password;
            }
            set
            {
                SetProperty(ref _password, value);
            }
        }

        bool _isPasswordValid = true;
        public bool IsPasswordValid
        {
            get
            {
                return _isPasswordValid;
            }
            set
            {
                SetProperty(ref _isPasswordValid, value);
            }
        }

        string _confirmPassword;
        public string ConfirmPassword
        {
            get
            {
                return _confirmPassword;
            }
            set
            {
                SetProperty(ref _confirmPassword, value);
            }
        }

        bool _isConfirmPasswordValid = true;
        public bool IsConfirmPasswordValid
        {
            get
            {
                return _isConfirmPasswordValid;
            }
            set
            {
                SetProperty(ref _isConfirmPasswordValid, value);
            }
        }

        /// <summary>
        /// Register copies this onto the User row on both the social and the email path.
        /// </summary>
        bool _isDailyNotificationEnabled = true;
        public bool IsDailyNotificationEnabled
        {
            get
            {
                return _isDailyNotificationEnabled;
            }
            set
            {
                SetProperty(ref _isDailyNotificationEnabled, value);
            }
        }

        /// <summary>
        /// Filled once by PopulateHours with 96 quarter-hour slots from 00:00 to 23:45.
        /// </summary>
        List<HourViewModel> _hours;
        public List<HourViewModel> Hours
        {
            get
            {
                return _hours;
            }
            set
            {
                SetProperty(ref _hours, value);
            }
        }

        /// <summary>
        /// Register reads SelectedHour.Hour to build DailyNotificationTime, so this must not be
        /// null when registering; PopulateHours sets it to 09:00.
        /// </summary>
        HourViewModel _selectedHour;
        public HourViewModel SelectedHour
        {
            get
            {
                return _selectedHour;
            }
            set
            {
                SetProperty(ref _selectedHour, value);
            }
        }

        /// <summary>
        /// Saved on the User row and passed to SetHasAnalyticsEnabled once registration succeeds.
        /// </summary>
        bool _isContactEnabled = true;
        public bool IsContactEnabled
        {
            get
            {
                return _isContactEnabled;
            }
            set
            {
                SetProperty(ref _isContactEnabled, value);
            }
        }

        /// <summary>
        /// Register and the sign-up methods set ErrorText; this flag controls whether it is shown,
        /// and CompleteRegistration clears it before each attempt.
        /// </summary>
        bool _thereIsAnError = false;
        public bool ThereIsAnError
        {
            get
            {
                return _thereIsAnError;
            }
            set
            {
                SetProperty(ref _thereIsAnError, value);
            }
        }

        string _errorText = "";
        public string ErrorText
        {
            get
            {
                return _errorText;
            }
            set
            {
                SetProperty(ref _errorText, value);
            }
        }


        /// <summary>
        /// Provider user waiting for step two. Null sends Register down the email path. After a
        /// successful email sign-up it holds the created row.
        /// </summary>
        User _socialUser;
        #endregion

        #region Constructor

        public RegUserPreferencesViewModel(IMvxBundle parameters, INotificationManager notificationManager, ILanguageConverter langConverter, ICloudService cloudService, ILocalPropertiesService localPropertiesService, INavigationController nav, IMvxLogProvider logProvider, IMvxNavigationService navigationService, User socialUser) : base(cloudService, nav, logProvider, navigationService)
        {     
            _notificationManager = notificationManager;
            _localPropertiesService = localPropertiesService;
            _socialUser = socialUser;

            _cloudService = cloudService;
            _languageConverter = langConverter;

            GoogleSignupCommand = new MvxCommand(GoogleSignup);
            FacebookSignupCommand = new MvxCommand(FacebookSignup);
            AccountCreationCommand = new MvxCommand(AccountCreation);
            HourSelectedCommand = new MvxCommand<IDropDownItemViewModel>(OnHourSelected);
            ReadTermsCommand = new MvxCommand(ReadTerms);
            CompleteRegistrationCommand = new MvxCommand(CompleteRegistration);

            // Must run before anything reads SelectedHour, since it also sets the default
            // selection.
            PopulateHours();

            _user = parameters.Data;

            // A user already obtained from a social provider skips step one and opens the details
            // form in social mode.
            if (_socialUser != null)
            {
                CreatingAccount = false;
                SecondStep = true;
                FirstStep = false;
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Closes through the navigation controller; called after a successful login.
        /// </summary>
        protected override void Close()
        {
            _navigationController.Close(this);
        }

        /// <summary>
        /// The loading popup is hidden when the method ends. If an awaited call throws, the error
        /// is reported and the generic error text is shown.
        /// </summary>
        async void GoogleSignup()
        {
            // The messenger is resolved from the IoC container on each call rather than held in a
            // field.
            var _messenger = MvvmCross.Mvx.IoCProvider.Resolve<IMvxMessenger>();
            _messenger.Publish(new LoadingPopupMessage(this) { ShowIt = true });
            try
            {
                // SignUpWithGoogle gives the provider's user or null. LoginAsync runs right after
                // it whatever the outcome, and its result is not used here.
                User user = await _cloudService.SignUpWithGoogle();

                await _cloudService.LoginAsync();

                if (user != null)
                {
                    var table = _cloudService.GetTable<User>();
                    // A matching GoogleId means an account already exists, so the user is logged
                    // in; no match keeps the provider user for step two.
                    var users = await table.ReadItemsAsyncWhere(u => u.GoogleId == user.GoogleId);

                    if (users.Count() > 0)
                    {
                        // The screen closes only when login returns a response; otherwise it stays
                        // on step one with no error text.
                        var authenticateResponse = await _cloudService.LoginAsync();
                        if (authenticateResponse != null)
                        {
                            Close();
                        }
                    }
                    else
                    {
                        // Register later fills in the remaining fields and inserts this user.
                        _socialUser = user;

                        CreatingAccount = false;
                        SecondStep = true;
                        FirstStep = false;
                    }
                }
                else
                {
                    ErrorText = _languageConverter.Convert("_genericRegError");
                    ThereIsAnError = true;
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                ErrorText = _languageConverter.Convert("_genericRegError");
                ThereIsAnError = true;
            }
            finally
            {
                _messenger.Publish(new LoadingPopupMessage(this) { ShowIt = false });
            }
        }

        async void FacebookSignup()
        {
            var _messenger = MvvmCross.Mvx.IoCProvider.Resolve<IMvxMessenger>();
            _messenger.Publish(new LoadingPopupMessage(this) { ShowIt = true });

            try
            {
                // Same flow as GoogleSignup, but the only LoginAsync call is for an existing
                // account.
                var user = await _cloudService.SignUpWithFacebook();

                if (user != null)
                {
                    var table = _cloudService.GetTable<User>();
                    // Accounts are matched by FacebookId.
                    var users = await table.ReadItemsAsyncWhere(u => u.FacebookId == user.FacebookId);

                    if (users.Count() > 0)
                    {
                        var authenticateResponse = await _cloudService.LoginAsync();
                        if (authenticateResponse != null)
                        {
                            Close();
                        }
                    }
                    else
                    {
                        _socialUser = user;

                        CreatingAccount = false;
                        SecondStep = true;
                        FirstStep = false;
                    }
                }
                else
                {
                    ErrorText = _languageConverter.Convert("_genericRegError");
                    ThereIsAnError = true;
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                ErrorText = _languageConverter.Convert("_genericRegError");
                ThereIsAnError = true;
            }
            finally
            {
                _messenger.Publish(new LoadingPopupMessage(this) { ShowIt = false });
            }
        }

        private void AccountCreation()
        {
            // Clearing a user stored by an earlier social attempt makes Register take the email
            // branch.
            _socialUser = null;
            SecondStep = true;
            FirstStep = false;

            CreatingAccount = true;
        }

        public void ReadTerms()
        {
            // Maps the app language code from the bundle to the language value used by the terms
            // page. Keys use the default case-sensitive comparer, so "pt" gives "pt-br" and
            // "pt-PT" gives "pt-pt".
            Dictionary<string, string> terms = new Dictionary<string, string>
            {
                {"zh", "zh-hans" },
                {"de", "de" },
                { "en", "en" },
                { "fr", "fr" },
                { "ja", "ja" },
                { "pt", "pt-br" },
                { "ru", "ru" },
                { "sv", "sv" },
                { "id", "id" },
                { "es", "es" },
                { "ar", "ar" },
                { "pt-PT", "pt-pt" }
            };

            // Any code not in the table, for example "it", falls back to "en".
            var langCode = "en";

            if (terms.ContainsKey(_user["appLanguageCode"]))
            {
                langCode = terms[_user["appLanguageCode"]];
            }

            // Opens the terms page in the device's external browser rather than inside the app.
            Browser.OpenAsync("https://app.example/terms-and-conditions?lang=" + langCode, BrowserLaunchMode.External);
        }

        /// <summary>
        /// True when any User row has the current Username. The comparison runs through the table
        /// query.
        /// </summary>
        public async Task<bool> CheckIfUserExists()
        {
            var table = _cloudService.GetTable<User>();
            var users = await table.ReadItemsAsyncWhere(u => u.Username == Username);

            return users.Count() > 0;
        }

        /// <summary>
        /// Same check as CheckIfUserExists, but on the email passed in, because the social path
        /// checks the provider's email rather than the Email field.
        /// </summary>
        public async Task<bool> CheckIfEmailExists(string email)
        {
            var table = _cloudService.GetTable<User>();
            var users = await table.ReadItemsAsyncWhere(u => u.Email == email);

            return users.Count() > 0;
        }

        private void OnHourSelected(IDropDownItemViewModel item)
        {
            // Finds the entry with ==. First throws when nothing matches, for example when the
            // item is not an HourViewModel and the as cast gives null.
            SelectedHour = Hours.Where(h => h == (item as HourViewModel)).First();
        }

        /// <summary>
        /// Returns false with ErrorText set on every failure path. The exception path also
        /// reports to App Center.
        /// </summary>
        private async Task<bool> Register()
        {
            try
            {
                // Username uniqueness is checked first on both paths. Storing the result in
                // IsUsernameValid lets the form mark the field.
                var userExists = await CheckIfUserExists();

                IsUsernameValid = !userExists;

                if (_socialUser != null)
                {
                    if (IsUsernameValid)
                    {
                        // The provider's email must not already belong to another User row.
                        if (await CheckIfEmailExists(_socialUser.Email))
                        {
                            ErrorText = _languageConverter.Convert("_emailSocialExists");
                            return false;
                        }

                        // Country, language and Bible values come from the bundle; a missing key
                        // throws, and the catch below returns false with the generic text.
                        _socialUser.CountryCode = _user["countryCode"];
                        _socialUser.AppLanguageCode = _user["appLanguageCode"];
                        _socialUser.BibleId = _user["bibleId"];
                        _socialUser.Username = Username;
                        // Only the time of day matters: a selected 07:30 becomes DateTime.MinValue
                        // plus 7 hours 30 minutes, with zero offset.
                        _socialUser.DailyNotificationTime = new DateTimeOffset(DateTime.MinValue.Add(SelectedHour.Hour), TimeSpan.Zero);
                        _socialUser.IsDailyNotificationEnabled = IsDailyNotificationEnabled;
                        _socialUser.IsContactEnabled = IsContactEnabled;

                        var table = _cloudService.GetTable<User>();
                        // Returns true right after the insert; CompleteRegistration then calls
                        // LoginAsync.
                        await table.CreateItemAsync(_socialUser);

                        return true;
                    }
                    else
                    {
                        // A taken username on the social path gives the generic text, while
                        // IsUsernameValid, now false, marks the field.
                        ErrorText = _languageConverter.Convert("_genericRegError");
                        return false;
                    }
                }
                else
                {
                    // All six flags must be true; IsUsernameValid has just been set from the
                    // lookup.
                    if (IsFirstNameValid && IsSurnameValid && IsEmailValid && IsUsernameValid && IsPasswordValid && IsConfirmPasswordValid)
                    {
                        // Checked before calling SignUp, so a known duplicate gets the
                        // _emailExists key without a sign-up request.
                        if (await CheckIfEmailExists(Email))
                        {
                            ErrorText = _languageConverter.Convert("_emailExists");
                            return false;
                        }

                        _user["firstName"] = FirstName;
                        _user["surname"] = Surname;
                        _user["username"] = Username;
                        _user["email"] = Email;
                        _user["password"] = Password;

                        // SignUp receives the whole dictionary: the bundle's own keys plus the
                        // five form values written above.
                        var respond = await _cloudService.SignUp(_user);

                        // Only code 4 continues. Codes 0 to 3 each set their own converter key,
                        // any other value sets the generic key, and all of them return false.
                        switch (respond.ResultCode)
                        {
                            case 0:
                                ErrorText = _languageConverter.Convert("_emailExistsRegError");
                                return false;
                            case 1:
                                ErrorText = _languageConverter.Convert("_usernameExistsRegError");
                                return false;
                            case 2:
                                ErrorText = _languageConverter.Convert("_b2cRegError");
                                return false;
                            case 3:
                                ErrorText = _languageConverter.Convert("_apiRegError");
                                return false;
                            case 4:
                                // Signs in with the new credentials first, then loads the new row
                                // by username so the preferences can be applied.
                                await _cloudService.LoginWithCredentialsAsync(Username, Password);

                                var table = _cloudService.GetTable<User>();
                          	var users = await table.ReadItemsAsyncWhere(u => u.Username == _username);

                                // If no row matches, FirstOrDefault gives null, setting the
                                // property throws, and the catch returns false with the generic
                                // text.
                                users.FirstOrDefault().DailyNotificationTime = new DateTimeOffset(DateTime.MinValue.Add(SelectedHour.Hour), TimeSpan.Zero);
                                users.FirstOrDefault().IsDailyNotificationEnabled = IsDailyNotificationEnabled;
                                users.FirstOrDefault().IsContactEnabled = IsContactEnabled;
                                await table.UpdateItemAsync(users.FirstOrDefault());
                              	
                                _socialUser = users.FirstOrDefault();
                                
                                return true;
                            default:
                                ErrorText = _languageConverter.Convert("_genericRegError");
                                return false;
                        }
                    }
                    else
                    {
                        ErrorText = _languageConverter.Convert("_fieldRegError");
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                ErrorText = _languageConverter.Convert("_genericRegError");
                return false;
            }
        }

        private async void CompleteRegistration()
        {
            // Clears the previous error so a retry starts without a banner.
            ThereIsAnError = false;

            var _messenger = MvvmCross.Mvx.IoCProvider.Resolve<IMvxMessenger>();
            _messenger.Publish(new LoadingPopupMessage(this) { ShowIt = true });

            // On false, Register has already set ErrorText, and it is shown below.
            var registered = await Register();

            if (registered)
            {
                // Both paths log in here after registering.
                var authenticateResponse = await _cloudService.LoginAsync();

                // The analytics preference is saved whenever registration succeeded, even if login
                // returns null.
                _localPropertiesService.SetHasAnalyticsEnabled(IsContactEnabled);

                if (authenticateResponse != null)
                {
                    // If a saved language differs from the one the converter last used, app start
                    // is reset so the new language applies. The wizard instance is tried before
                    // the welcome one; if neither exists, the screen stays open.
                    if (_localPropertiesService.IsThereLangSelected() && _languageConverter.LastLanguageCodeUsed != _localPropertiesService.GetLanguageSelected())
                    {
                        if (CustomMvxAppStart<WizardViewModel>.Instance != null)
                        {
                            CustomMvxAppStart<WizardViewModel>.Instance.ResetStart();
                        }
                        else if (CustomMvxAppStart<WelcomeViewModel>.Instance != null)
                        {
                            CustomMvxAppStart<WelcomeViewModel>.Instance.ResetStart();
                        }                  
                    }
                    else
                    {
                        // Without a language change, only this screen closes.
                        Close();
                    }
                }
            }
            else
            {
                // Shows the ErrorText that Register set.
                ThereIsAnError = true;
            }

            // The popup is hidden on success and on failure.
            _messenger.Publish(new LoadingPopupMessage(this) { ShowIt = false });
        }
        #endregion

        #region Aux Methods

        private void PopulateHours()
        {
            List<HourViewModel> hours = new List<HourViewModel>();

            // Each hour gets four entries, so the list holds 24 × 4 = 96 slots in time order.
            for (int i = 0; i < 24; i++)
            {
                var hour = new TimeSpan(i, 0, 0);
                var quarter = new TimeSpan(i, 15, 0);
                var half = new TimeSpan(i, 30, 0);
                var threeQuarter = new TimeSpan(i, 45, 0);

                // Hours below 10 get a leading zero in the label. Codes are the unpadded hour plus
                // "", "q", "h" or "2q". For example, i = 7 gives "07:00" with code "7" and "07:15"
                // with code "7q", and i = 14 gives "14:45" with code "142q".
                if (i < 10)
                {
                    hours.Add(new HourViewModel("0" + i.ToString() + ":" + "00", i.ToString(), hour));
                    hours.Add(new HourViewModel("0" + i.ToString() + ":" + "15", i.ToString() + "q", quarter));
                    hours.Add(new HourViewModel("0" + i.ToString() + ":" + "30", i.ToString() + "h", half));
                    hours.Add(new HourViewModel("0" + i.ToString() + ":" + "45", i.ToString() + "2q", threeQuarter));
                }
                else
                {
                    hours.Add(new HourViewModel(i.ToString() + ":" + "00", i.ToString(), hour));
                    hours.Add(new HourViewModel(i.ToString() + ":" + "15", i.ToString() + "q", quarter));
                    hours.Add(new HourViewModel(i.ToString() + ":" + "30", i.ToString() + "h", half));
                    hours.Add(new HourViewModel(i.ToString() + ":" + "45", i.ToString() + "2q", threeQuarter));
                }
            }

            Hours = hours;

            // Code "9" is the 09:00 entry, which the loop always creates, so First finds it.
            SelectedHour = Hours.Where(h => h.Code == "9").First();
        }

        #endregion
    }
}
