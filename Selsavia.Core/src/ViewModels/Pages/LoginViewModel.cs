/*
 * Runs the sign-in page with three ways in: Google, Facebook, or username and password.
 * ChoosingLogin, SigningIn and IsLoggingIn together decide what the view shows. They move from
 * provider choice, to the credentials form, to a request in progress. Each social login gets a
 * user from the cloud service and looks up the stored User row by provider id. A found row becomes
 * LoggedUser, and the page either reloads the app for a changed language or closes. With no row, a
 * popup offers to register or to pick another account. Credential sign-in checks for empty fields,
 * authenticates, and finds the User row by its B2C id. Failures are shown by clearing the validity
 * flags.
 */
using System;
using System.Threading.Tasks;
using Selsavia.Core.Interfaces;
using Selsavia.Core.Models;
using Selsavia.Core.ViewModels.Popup;
using Selsavia.Core.Messages;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Selsavia.CommonDatas;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Microsoft.Azure.Mobile.Client;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Commands;

namespace Selsavia.Core.ViewModels.Pages
{
    public class LoginViewModel:BaseViewModel
    {
        private IMvxMessenger _mvxMessenger;
        private ILanguageConverter _languageConverter;
        private ILocalPropertiesService _localPropertiesService;
        private ICloudService _cloudService;
        private INavigationController _navigationController;
        private IGetPlatformService _getPlatformService;

        /// <summary>
        /// Backing flags read through the derived properties below; each setter raises the
        /// properties that depend on its flag.
        /// </summary>
        private bool _signingIn;
        private bool _isLoggingIn;

        public IMvxCommand GoogleLoginCommand { get; set; }
        public IMvxCommand FacebookLoginCommand { get; set; }
        public IMvxCommand CustomLoginCommand { get; set; }
        public IMvxCommand CancelLoginCommand { get; set; }
        public IMvxCommand PasswordRecoverCommand { get; set; }
        public IMvxCommand SignInCommand { get; set; }
        public IMvxCommand RegisterCommand { get; set; }


        /// <summary>
        /// True while the form is open or a request is running; raised from both the SigningIn and
        /// IsLoggingIn setters.
        /// </summary>
        public bool SigningInOrLoggingIn
        {
            get { return _signingIn || _isLoggingIn; }
        }


        /// <summary>
        /// Reads false during a request even when the form flag is set. For example, _signingIn
        /// true and _isLoggingIn true gives false. That is why the IsLoggingIn setter also raises
        /// SigningIn.
        /// </summary>
        public bool SigningIn
        {
            get
            {
                return _signingIn && !_isLoggingIn;
            }
            set
            {
                SetProperty(ref _signingIn, value);
                RaisePropertyChanged(() => SigningInOrLoggingIn);
            }
        }

        /// <summary>
        /// Starts true so the provider choice is the first thing shown.
        /// </summary>
        private bool _choosingLogin = true;
        public bool ChoosingLogin
        {
            get { return _choosingLogin; }
            set { SetProperty(ref _choosingLogin, value); }
        }

        public bool IsLoggingIn
        {
            get { return _isLoggingIn; }
            set
            {
                SetProperty(ref _isLoggingIn, value);
                RaisePropertyChanged(() => SigningIn);
                RaisePropertyChanged(() => SigningInOrLoggingIn);
            }
        }

        private string _username = "";
        public string Username
        {
            get { return _username; }
            set { SetProperty(ref _username, value); }
        }

        /// <summary>
        /// Starts true; SignIn only ever sets it false.
        /// </summary>
        private bool _isUsernameValid = true;
        public bool IsUsernameValid
        {
            get { return _isUsernameValid; }
            set { SetProperty(ref _isUsernameValid, value); }
        }

        private string _password = "";
        public string Password
        {
            get { return _password; }
            set { SetProperty(ref _password, value); }
        }

        private bool _isPasswordValid = true;
        public bool IsPasswordValid
        {
            get { return _isPasswordValid; }
            set
            {
                SetProperty(ref _isPasswordValid, value);
                RaisePropertyChanged(() => ShowPasswordReset);
            }
        }

        /// <summary>
        /// Derived from IsPasswordValid, whose setter raises this property.
        /// </summary>
        public bool ShowPasswordReset
        {
            get { return !_isPasswordValid; }
        }

        public LoginViewModel(ICloudService cloudService,
                              ILocalPropertiesService localPropertiesService,
                              ILanguageConverter languageConverter,
                              IMvxMessenger mvxMessenger,
                              INavigationController navigationController,
                              IMvxLogProvider logProvider,
                              IMvxNavigationService navigationService,
                              IGetPlatformService getPlatformService)
                              : base(cloudService, navigationController, logProvider, navigationService)
        {
            _languageConverter = languageConverter;
            _mvxMessenger = mvxMessenger;
            _localPropertiesService = localPropertiesService;
            _cloudService = cloudService;
            _navigationController = navigationController;
            _getPlatformService = getPlatformService;
            GoogleLoginCommand = new MvxCommand(GoogleLogin);
            FacebookLoginCommand = new MvxCommand(FacebookLogin);
            CustomLoginCommand = new MvxCommand(CustomLogin);
            CancelLoginCommand = new MvxCommand(CancelLogin);
            PasswordRecoverCommand = new MvxCommand(PasswordRecover);
            SignInCommand = new MvxCommand(CallSignIn);
        }


        /// <summary>
        /// Back from the form returns to the provider choice without leaving the page. It tests the
        /// SigningIn getter, so during a request (IsLoggingIn true) that reads false and the page
        /// is closed instead.
        /// </summary>
        protected override void Close()
        {
            if(SigningIn)
            {
                SigningIn = false;
                ChoosingLogin = true;
            }
            else
            {
                _navigationController.Close(this);
            }
        }

        public void ShowSignIn()
        {
            ChoosingLogin = true;
        }

        /// <summary>
        /// Async void; exceptions are caught here. Sets all three flags before awaiting, so the
        /// view shows the request at once, and clears SigningIn and IsLoggingIn on every path
        /// afterwards.
        /// </summary>
        public async void GoogleLogin()
        {
            ChoosingLogin = false;
            SigningIn = true;
            IsLoggingIn = true;
            try
            {
                User user = await _cloudService.SignUpWithGoogle();
                if (user != null)
                {
                    // If several rows share the GoogleId, the first returned becomes the logged
                    // user.
                    List<User> users = await _cloudService.GetTable<User>().ReadItemsAsyncWhere(u => u.GoogleId == user.GoogleId);
                    if (users.Count() > 0)
                    {
                        _cloudService.LoggedUser = users.FirstOrDefault();
                        // A true result means the app start was reset for a new language, so
                        // closing this page is skipped.
                        if (!ReloadUIIfNeeded())
                            _navigationController.Close(this);
                    }
                    else
                    {
                        // No stored account: the popup's first command opens profile completion
                        // with the provider's user, the second returns to the provider choice.
                        // Tagged with the registration context for whoever handles it.
                        _mvxMessenger.Publish(new BooleanChoosePopupMessage(this, new BooleanChoosePopupViewModel(
                            _languageConverter.Convert("lblRegNeeded"),
                            _languageConverter.Convert("lblRegWithThisAccount"),
                            _languageConverter.Convert("lblContinueRegistering"),
                            _languageConverter.Convert("lblCancelRegistering"),
                            new MvxCommand(() => ProcedeToRegistration(user)),
                            new MvxCommand(SwitchAccount)))
                        { Context = MessageContext.RegistrationMessage });
                    }
                }
                else
                {
                    // A null user from the sign-up call goes back to the provider choice.
                    ChoosingLogin = true;
                }
            }
            catch (Exception)
            {
                // A failed sign-up or lookup returns to the provider choice, as a null user does.
                ChoosingLogin = true;
            }
            // After the popup branch this leaves ChoosingLogin false with no form open until the
            // user picks an option.
            SigningIn = false;
            IsLoggingIn = false;
        }

        private void ProcedeToRegistration(User user)
        {
            _navigationController.CompleteProfileCreation(user);
        }


        private void SwitchAccount()
        {
            SigningIn = false;
            ChoosingLogin = true;
        }

        /// <summary>
        /// Acts only when a language is saved locally and differs from the converter's last used
        /// code. It resets the Wizard app start if set, otherwise the Welcome one, and returns true
        /// only when a reset happened. Example: saved "fr", last used "en", Wizard instance set:
        /// reset, returns true.
        /// </summary>
        private bool ReloadUIIfNeeded()
        {
            if (_localPropertiesService.IsThereLangSelected() && _languageConverter.LastLanguageCodeUsed != _localPropertiesService.GetLanguageSelected())
            {
                if (CustomMvxAppStart<WizardViewModel>.Instance != null)
                {
                    CustomMvxAppStart<WizardViewModel>.Instance.ResetStart();
                    return true;

                }
                else if (CustomMvxAppStart<WelcomeViewModel>.Instance != null)
                {
                    CustomMvxAppStart<WelcomeViewModel>.Instance.ResetStart();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same flow as GoogleLogin, with Facebook sign-up and a FacebookId match.
        /// </summary>
        public async void FacebookLogin()
        {
            ChoosingLogin = false;
            SigningIn = true;
            IsLoggingIn = true;
            try
            {
                User user = await _cloudService.SignUpWithFacebook();
                if (user != null)
                {
                    List<User> users = await _cloudService.GetTable<User>().ReadItemsAsyncWhere(u => u.FacebookId == user.FacebookId);
                    if (users.Count() > 0)
                    {
                        _cloudService.LoggedUser = users.FirstOrDefault();
                        if (!ReloadUIIfNeeded())
                            _navigationController.Close(this);
                    }
                    else
                    {
                        _mvxMessenger.Publish(new BooleanChoosePopupMessage(this, new BooleanChoosePopupViewModel(
                            _languageConverter.Convert("lblRegNeeded"),
                            _languageConverter.Convert("lblRegWithThisAccount"),
                            _languageConverter.Convert("lblContinueRegistering"),
                            _languageConverter.Convert("lblCancelRegistering"),
                            new MvxCommand(() => ProcedeToRegistration(user)),
                            new MvxCommand(SwitchAccount)))
                        { Context = MessageContext.RegistrationMessage });
                    }
                }
                else
                {
                    ChoosingLogin = true;
                }
            }
            catch (Exception)
            {
                ChoosingLogin = true;
            }
            SigningIn = false;
            IsLoggingIn = false;
        }

        /// <summary>
        /// Only opens the credentials form; no request starts until SignIn.
        /// </summary>
        public void CustomLogin()
        {
            ChoosingLogin = false;
            SigningIn = true;
        }

        public void CancelLogin()
        {
            _navigationController.Close(this);
        }

        public void PasswordRecover()
        {
            _navigationController.ChangePassword();
        }

        /// <summary>
        /// Adapts SignIn to a plain command, discarding its Task and result.
        /// </summary>
        private void CallSignIn()
        {
            SignIn();
        }

        /// <summary>
        /// Returns true only when a User row is found and made LoggedUser. An empty username marks
        /// both fields invalid; an empty username with a filled password still does. An empty
        /// password alone marks only the password.
        /// </summary>
        public async Task<bool> SignIn()
        {
            if (string.IsNullOrEmpty(Username))
            {
                IsUsernameValid = false;
                IsPasswordValid = false;
                return false;
            }
            else if  (string.IsNullOrEmpty(Password))
            {
                IsPasswordValid = false;
                return false;
            }

            IsLoggingIn = true;
            try
            {
                var res = await _cloudService.LoginWithCredentialsAsync(Username, Password);
                if (!string.IsNullOrEmpty(res.Error))
                {
                    // The service's error text decides the field. "Username" flags the username;
                    // any other non-empty error flags the password, which also shows the reset
                    // link.
                    if (res.Error == "Username")
                        IsUsernameValid = false;
                    else
                        IsPasswordValid = false;

                    IsLoggingIn = false;
                    return false;
                }
                // The id returned by authentication is matched against each user's B2CId; a
                // successful login with no such row counts as a bad username.
                List<User> users = await _cloudService.GetTable<User>().ReadItemsAsyncWhere(u => u.B2CId == res.AuthId);

                if (users.Count() == 0)
                {
                    IsUsernameValid = false;
                    IsLoggingIn = false;
                    return false;
                }
                else
                {
                    _cloudService.LoggedUser = users.FirstOrDefault();
                    if (!ReloadUIIfNeeded())
                        _navigationController.Close(this);
                    return true;
                }

            }
            catch (System.Exception)
            {
                // Any exception from login or lookup marks both fields invalid and ends the
                // request state.
                IsUsernameValid = false;
                IsPasswordValid = false;
                IsLoggingIn = false;
                return false;
            }
        }

        public void ShowSignInError()
        {

        }
    }
}
