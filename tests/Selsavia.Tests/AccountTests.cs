/*
 * Drives the running app through its account flows (start-up, sign-in, social sign-in, password
 * reset, two-step registration, sign-out and account deletion) and checks the outcome in the cloud
 * service, the local properties, secure storage and the backend's User table. Every step that
 * touches the app goes through AppFixture.OnMain on the main thread, and WaitUntil polls for the
 * resulting page or state. All tests share one app instance through the "App" collection, so most
 * begin by reaching home or signing out and many end back on home.
 * OAuthLoginPresenter.BrowserAccount and the logged-with property are static or device state, so
 * tests that set them clear them in a finally block. The private helpers sign users up directly,
 * try a sign-in and report the field marks, read the User table over HTTP, and fake focus changes
 * to run the page validators.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Selsavia.CommonDatas;
using Selsavia.Core;
using Selsavia.Core.Interfaces;
using Selsavia.Core.Messages;
using Selsavia.Core.Models;
using Selsavia.Core.Services;
using Selsavia.Core.ViewModels;
using Selsavia.Core.ViewModels.Pages;
using Selsavia.Core.ViewModels.Pages.Registration;
using Selsavia.Core.ViewModels.Pages.Tabs;
using Selsavia.Views;
using Selsavia.Views.Pages;
using Selsavia.Views.Pages.Registration;
using Xamarin.Auth;
using Xamarin.Auth.Presenters;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace Selsavia.Tests
{
    /// <summary>Start-up, sign-in, registration and sign-out.</summary>
    [Collection("App")]
    public class AccountTests
    {
        /// <summary>
        /// The Bible code that sign-ups send as bibleId, and that the wizard and step 1 of
        /// registration are expected to have selected.
        /// </summary>
        private const string Net = "71c6eab17ae5b667-01";
        /// <summary>
        /// Static because xUnit creates a new test class instance for each test; it reaches the
        /// backend's tables and the password form directly, without going through the app.
        /// </summary>
        private static readonly HttpClient _http = new HttpClient();
        private readonly AppFixture _app;
        /// <summary>
        /// Both services are resolved from the app's IoC container, which the collection fixture
        /// has set up before any test instance is created.
        /// </summary>
        private readonly ICloudService _cloud = AppFixture.Resolve<ICloudService>();
        private readonly ILocalPropertiesService _props = AppFixture.Resolve<ILocalPropertiesService>();

        public AccountTests(AppFixture app)
        {
            _app = app;
        }

        [Fact]
        public async Task TheWelcomeScreenSignsTheSavedUserInThenShowsHome()
        {
            var user = await _app.SignInNewUser();
            // The stored token is expected to belong to the new user, so the later welcome-screen
            // launch has a saved sign-in to restore.
            var stored = await _app.OnMain(() => AppFixture.Resolve<ILoginProvider>().RetrieveTokenFromSecureStore());
            Assert.Equal(user.B2CId, stored?.UserId);
            // A new launch: the sign-in saved on the device, no session in memory.
            await _app.OnMain(() =>
            {
                // Clearing both the client's user and LoggedUser leaves only the token in secure
                // storage, so any sign-in after this point has to come from the welcome screen.
                _cloud.Client.CurrentUser = null;
                _cloud.LoggedUser = null;
            });
            // Started before navigating, so the elapsed time covers the welcome screen; the check
            // allows 1.9 s to leave timer slack under the 2 s stay.
            var watch = Stopwatch.StartNew();
            await _app.OnMain(() => AppFixture.Resolve<IMvxNavigationService>().Navigate<WelcomeViewModel>());
            await _app.WaitForPage<WelcomePage>();
            await _app.WaitUntil(OnHome, "home after the welcome screen");
            Assert.True(watch.Elapsed >= TimeSpan.FromSeconds(1.9), "the welcome screen stays 2 s");
            Assert.Equal(user.Id, _cloud.LoggedUser?.Id);
            Assert.Equal(user.B2CId, _cloud.Client.CurrentUser?.UserId);
            // App.OnStart at launch registered the app's two links with the platform.
            var links = await _app.OnMain(() =>
            {
                var appLinks = Application.Current.AppLinks;
                // Reads the private _entries field of the AppLinks object by reflection and takes
                // its keys as the registered link URIs; if that field is renamed, GetField returns
                // null and the call throws.
                var entries = (IDictionary)appLinks.GetType().GetField("_entries", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(appLinks);
                return entries.Keys.Cast<string>().ToList();
            });
            Assert.Contains("https://open.scripture-app.example/app/", links);
            Assert.Contains("https://open.scripture-app.example/app/communityinvite?id", links);
        }

        [Fact]
        public async Task ReconnectingAfterBeingOfflineSignsTheSavedUserInAgain()
        {
            var user = await _app.SignInNewUser();
            await _app.OnMain(() =>
            {
                _cloud.Client.CurrentUser = null;
                _cloud.LoggedUser = null;
            });
            try
            {
                // The finally block restores Internet access even if going offline throws, so
                // later tests sharing the app are not left offline.
                await _app.OnMain(() => Connectivity.SetNetworkAccess(NetworkAccess.None));
            }
            finally
            {
                await _app.OnMain(() => Connectivity.SetNetworkAccess(NetworkAccess.Internet));
                // Cleared so the app's offline-start flag does not carry over into later tests.
                App.StartedOffline = false;
            }
            // Nothing here calls a sign-in, so the session is expected to come back from the app's
            // own reaction to regaining the connection, within the default 30 s.
            await _app.WaitUntil(() => _cloud.LoggedUser?.Id == user.Id, "the sign-in on reconnecting");
        }

        [Fact]
        public async Task TheWizardShowsNoConnectionAndReloadsTheBiblesWhenOnlineAgain()
        {
            await _app.EnsureHome();
            await _app.OnMain(() => AppFixture.Resolve<IMvxNavigationService>().Navigate<WizardViewModel>());
            var wizard = Vm<WizardViewModel>(await _app.WaitForPage<WizardPage>());
            // Waiting for the first load means that NoConnection afterwards can only come from
            // dropping the connection, not from a load still in progress.
            await _app.WaitUntil(() => wizard.SelectedBible != null, "the wizard's Bibles");
            try
            {
                await _app.OnMain(() => Connectivity.SetNetworkAccess(NetworkAccess.None));
                // No wait here, so the wizard must update NoConnection and CanScroll while the
                // connectivity change itself is being handled on the main thread.
                await _app.OnMain(() =>
                {
                    Assert.True(wizard.NoConnection);
                    Assert.False(wizard.CanScroll);
                });
            }
            finally
            {
                await _app.OnMain(() => Connectivity.SetNetworkAccess(NetworkAccess.Internet));
                App.StartedOffline = false;
            }
            // Reloading is complete only when every flag has settled and the selection is back on
            // Net; checking SelectedBible alone could pass on the old list.
            await _app.WaitUntil(() => !wizard.NoConnection && wizard.CanScroll && !wizard.IsLoading && wizard.SelectedBible?.Code == Net, "the reloaded Bibles");
            await _app.OnMain(() => wizard.SaveAndExitCommand.Execute());
            await _app.WaitUntil(OnHome, "home after the wizard");
            Assert.Equal(Net, _props.GetBibleSelected());
        }

        [Fact]
        public async Task HomeSwitchesTabOnGoToHomePageTabMessage()
        {
            var home = await _app.EnsureHome();
            var messenger = AppFixture.Resolve<IMvxMessenger>();
            // Each pair is a tab and the index of its child page in the home page; the order
            // visits every tab once and ends on reading, index 0.
            var tabs = new[] { (HomePageTabs.ProfileTab, 3), (HomePageTabs.CommunityTab, 2), (HomePageTabs.VideoWallTab, 1), (HomePageTabs.ReadingTab, 0) };
            foreach (var (tab, index) in tabs)
            {
                await _app.OnMain(() => messenger.Publish(new GoToHomePageTabMessage(this, tab)));
                await _app.WaitUntil(() => home.CurrentPage == home.Children[index], tab.ToString());
            }
            // Each home child is a NavigationPage, and its current page's binding context tells
            // which tab view model it shows; the expected list fixes indices 0 to 3.
            var models = await _app.OnMain(() => home.Children.Select(t => ((BindableObject)((NavigationPage)t).CurrentPage).BindingContext.GetType()).ToList());
            Assert.Equal(new[] { typeof(HomeTabViewModel), typeof(VideoWallTabViewModel), typeof(CommunityTabViewModel), typeof(ProfileTabViewModel) }, models);
        }

        [Fact]
        public async Task SignInMarksTheFieldOfEachFailure()
        {
            // Gives a real username for the wrong-password cases, then signs out so each attempt
            // starts with nobody signed in.
            var user = await _app.SignInNewUser();
            await _app.OnMain(() => _cloud.Logout());
            // Credentials whose User row is gone.
            var orphan = await SignUp();
            // The orphan keeps valid credentials but loses its User row, which is deleted by id
            // through the table endpoint.
            var row = (await Users()).First(u => (string)u["Username"] == orphan);
            (await _http.DeleteAsync($"{Constants.AppServiceUrl}/tables/User/{row["id"]}")).EnsureSuccessStatusCode();

            // Each tuple is (IsUsernameValid, IsPasswordValid, ShowPasswordReset) from TrySignIn.
            // Known user with wrong password gives (true, false, true); unknown user and orphan
            // both give (false, true, false): only the username is marked and no reset link is
            // shown.
            Assert.Equal((false, false, true), await TrySignIn("", "x"));
            Assert.Equal((true, false, true), await TrySignIn(user.Username, ""));
            Assert.Equal((false, true, false), await TrySignIn("nobody" + Guid.NewGuid().ToString("N"), "Secret-123"));
            Assert.Equal((true, false, true), await TrySignIn(user.Username, "Wrong-456"));
            Assert.Equal((false, true, false), await TrySignIn(orphan, "Secret-123"));
            // None of the five failed attempts may leave a session behind.
            Assert.Null(_cloud.LoggedUser);
            await _app.OnMain(() => _cloud.Logout());
        }

        [Fact]
        public async Task SocialSignInEndsInTheNoUserBranchWithoutTheProvidersProfile()
        {
            await SignOut();
            var login = await _app.ShowLogin();
            try
            {
                // The user signs in at the provider's page; the profile is then fetched from the provider's own address.
                OAuthLoginPresenter.BrowserAccount = new Account("ann", new Dictionary<string, string> { ["access_token"] = "social-ann", ["token_type"] = "Bearer" });
                // Both providers run with the same account. Each is expected to return to the
                // provider choice with nobody signed in, while still recording that provider as
                // the logged-with method.
                foreach (var (command, provider) in new[] { (login.GoogleLoginCommand, LoginWithService.GOOGLE), (login.FacebookLoginCommand, LoginWithService.FB) })
                {
                    await _app.OnMain(() => command.Execute());
                    await _app.WaitUntil(() => login.ChoosingLogin && !login.IsLoggingIn, provider + " back to the provider choice");
                    Assert.Null(_cloud.LoggedUser);
                    Assert.Equal(provider, _props.GetLoggedWith());
                }
                // Neither failure may close the login page.
                Assert.IsType<LoginPage>(await _app.OnMain(() => AppFixture.ShownPage));
            }
            finally
            {
                OAuthLoginPresenter.BrowserAccount = null;
                // Clears the logged-with value the attempts recorded, so it does not affect later
                // tests.
                await _app.OnMain(() => _props.DeleteLoggedWith());
            }
            // Closing the login page returns to home, which is where the next test expects the app
            // to be.
            await _app.OnMain(() => login.CancelLoginCommand.Execute());
            await _app.WaitUntil(OnHome, "home after closing the login page");
        }

        [Fact]
        public async Task ThePasswordPageOpensTheResetLinkAndClosesOnTheRedirect()
        {
            var user = await _app.SignInNewUser();
            await _app.OnMain(() => _cloud.Logout());
            var login = await _app.ShowLogin();
            await _app.OnMain(() => login.PasswordRecoverCommand.Execute());
            var page = await _app.WaitForPage<PasswordPage>();
            // Looks the web view up by its x:Name on the page.
            var web = await _app.OnMain(() => page.FindByName<WebView>("_webView"));
            Assert.Equal(Constants.ChangePasswordLink, await _app.OnMain(() => ((UrlWebViewSource)web.Source).Url));
            // The user fills in the form on that page; the web view then reports where the server sent it.
            var form = new FormUrlEncodedContent(new Dictionary<string, string> { ["username"] = user.Username, ["oldPassword"] = "Secret-123", ["newPassword"] = "Changed-456" });
            // HttpClient follows redirects by default, so the final response's request URI is
            // where the server sent the form; the web view is then handed that address.
            var landed = (await _http.PostAsync(Constants.ChangePasswordLink, form)).RequestMessage.RequestUri.ToString();
            // SetValueFromRenderer changes Source the way a platform renderer reports navigation,
            // so the page reacts to the landing address as it would on a device.
            await _app.OnMain(() => ((IElementController)web).SetValueFromRenderer(WebView.SourceProperty, new UrlWebViewSource { Url = landed }));
            await _app.WaitForPage<LoginPage>();
            await _app.OnMain(() =>
            {
                login.Username = user.Username;
                login.Password = "Changed-456";
            });
            // Signing in with the new password proves the change reached the backend, not just
            // that the page closed.
            Assert.True(await _app.OnMain(() => login.SignIn()));
            await _app.WaitUntil(OnHome, "home after signing in with the new password");
        }

        [Fact]
        public async Task RegistrationInTwoStepsCreatesTheUserAndSignsIn()
        {
            await SignOut();
            await _app.OnMain(() => AppFixture.Resolve<INavigationController>().ShowSignup());
            var step1 = await Step1();
            Assert.Equal(466, step1.Countries.Count);
            Assert.Equal(Net, step1.SelectedBible?.Code);
            // Continue needs the country, the app language and the Bible.
            await _app.OnMain(() =>
            {
                // With no app language selected, Continue must leave step 1 showing, as the next
                // assert checks.
                step1.SelectedAppLanguage = null;
                step1.ContinueCommand.Execute();
            });
            Assert.IsType<RegBiblePreferencesPage>(await _app.OnMain(() => AppFixture.ShownPage));
            // Picking the country en-US is expected to fill in the app language as "en".
            await _app.OnMain(() => step1.CountrySelectedCommand.Execute(step1.Countries.First(c => c.Code == "en-US")));
            Assert.Equal("en", step1.SelectedAppLanguage?.Code);
            await _app.OnMain(() => step1.ContinueCommand.Execute());

            var page = await _app.WaitForPage<RegUserPreferencesPage>();
            var step2 = Vm<RegUserPreferencesViewModel>(page);
            // Moves the page to its second step in account-creation mode; the social path further
            // down checks the opposite mode.
            await _app.OnMain(() => step2.AccountCreationCommand.Execute());
            Assert.True(step2.SecondStep && step2.CreatingAccount);
            // A ten-hex-character random suffix keeps the username and email unique across runs
            // against the same backend.
            var name = "reg" + Guid.NewGuid().ToString("N").Substring(0, 10);
            await _app.OnMain(() =>
            {
                step2.FirstName = "Eve";
                step2.Surname = "Moss";
                step2.Username = name;
                step2.Email = name + "@example.org";
                step2.Password = step2.ConfirmPassword = "Secret-123";
                step2.HourSelectedCommand.Execute(step2.Hours.First(h => h.Code == "7h"));
                step2.IsContactEnabled = false;
            });
            // Fields are validated only when they lose focus, so setting the values alone would
            // leave the valid flags unset.
            await Blur(page, "_firstName", "_surname", "_username", "_email", "_password", "_passwordConfirmation");
            await _app.WaitUntil(() => step2.IsFirstNameValid && step2.IsSurnameValid && step2.IsUsernameValid && step2.IsEmailValid
                && step2.IsPasswordValid && step2.IsConfirmPasswordValid, "valid fields");
            await _app.OnMain(() => step2.CompleteRegistrationCommand.Execute());
            // Allows 60 s because registering creates the account and then signs in.
            await _app.WaitUntil(() => _cloud.LoggedUser?.Username == name, "the new user signed in", 60);
            await _app.WaitUntil(OnHome, "home after registering");

            // Single also fails if registration wrote the row twice.
            var row = (await Users()).Single(u => (string)u["Username"] == name);
            Assert.Equal(("en-US", "en", Net, name + "@example.org"), ((string)row["CountryCode"], (string)row["AppLanguageCode"], (string)row["BibleId"], (string)row["Email"]));
            Assert.True((bool)row["IsDailyNotificationEnabled"]);
            Assert.False((bool)row["IsContactEnabled"]);
            // Users keeps dates as strings, so the value is parsed here with its offset; choosing
            // "7h" is expected to store 07:30 in UTC.
            Assert.Equal(new TimeSpan(7, 30, 0), DateTimeOffset.Parse((string)row["DailyNotificationTime"]).UtcDateTime.TimeOfDay);
        }

        [Fact]
        public async Task RegistrationReportsFieldErrorsTakenNamesAndSignUpFailures()
        {
            await SignOut();
            var taken = await SignUp();
            // Opens step 2 directly with the country, language and Bible that step 1 would pass
            // on.
            await _app.OnMain(() => AppFixture.Resolve<INavigationController>().GoToUserProfileCreation("en-US", "en", Net));
            var page = await _app.WaitForPage<RegUserPreferencesPage>();
            var step2 = Vm<RegUserPreferencesViewModel>(page);
            var converter = AppFixture.Resolve<ILanguageConverter>();
            var name = "err" + Guid.NewGuid().ToString("N").Substring(0, 10);
            // Each attempt re-enters creation mode, refills every field, blurs only the named
            // fields so only their validators run, then returns the error text once ThereIsAnError
            // is set.
            async Task<string> Register(string username, string email, string password, params string[] blur)
            {
                await _app.OnMain(() =>
                {
                    step2.AccountCreationCommand.Execute();
                    step2.FirstName = "Eve";
                    step2.Surname = "Moss";
                    step2.Username = username;
                    step2.Email = email;
                    step2.Password = step2.ConfirmPassword = password;
                });
                await Blur(page, blur);
                await _app.OnMain(() => step2.CompleteRegistrationCommand.Execute());
                await _app.WaitUntil(() => step2.ThereIsAnError, "the registration error");
                return step2.ErrorText;
            }

            // An invalid email blurred gives the field error; the taken user's email gives
            // _emailExists; the taken username in capitals gives _usernameExistsRegError, so that
            // check ignores case; password 12345 gives _b2cRegError; an empty username gives
            // _apiRegError.
            Assert.Equal(converter.Convert("_fieldRegError"), await Register(name, "not-an-email", "Secret-123", "_email"));
            Assert.False(step2.IsEmailValid);
            Assert.Equal(converter.Convert("_emailExists"), await Register(name, taken + "@example.org", "Secret-123", "_email"));
            Assert.Equal(converter.Convert("_usernameExistsRegError"), await Register(taken.ToUpperInvariant(), name + "@example.org", "Secret-123"));
            Assert.Equal(converter.Convert("_b2cRegError"), await Register(name, name + "@example.org", "12345"));
            Assert.Equal(converter.Convert("_apiRegError"), await Register("", name + "@example.org", "Secret-123"));
            // None of the five failed attempts may leave a User row with the new email.
            Assert.DoesNotContain(await Users(), u => (string)u["Email"] == name + "@example.org");
            await _app.OnMain(() => step2.CloseCommand.Execute());
            await _app.WaitUntil(OnHome, "home after leaving the registration");
        }

        [Fact]
        public async Task ASocialUserCompletesRegistrationWithAFreeUsername()
        {
            await SignOut();
            var taken = await SignUp();
            var googleId = "g" + Guid.NewGuid().ToString("N");
            var social = new User { GoogleId = googleId, FirstName = "Gia", Surname = "Ng", Email = googleId + "@example.org" };
            // Where SignUpWithGoogle leaves the device when the provider's profile comes back.
            await _app.OnMain(() => _props.SetLoggedWith(LoginWithService.GOOGLE));
            // Goes through the SecureStorage stub, which writes it to the JSON file in the data
            // folder.
            await SecureStorage.SetAsync("GoogleId", googleId);
            OAuthLoginPresenter.BrowserAccount = new Account("gia", new Dictionary<string, string> { ["access_token"] = "google-" + googleId });
            try
            {
                // The "registration needed" popup's Continue.
                await _app.OnMain(() => AppFixture.Resolve<INavigationController>().CompleteProfileCreation(social));
                var step1 = await Step1();
                await _app.OnMain(() =>
                {
                    // The social path still needs a country in step 1 before Continue.
                    step1.CountrySelectedCommand.Execute(step1.Countries.First(c => c.Code == "en-US"));
                    step1.ContinueCommand.Execute();
                });
                var step2 = Vm<RegUserPreferencesViewModel>(await _app.WaitForPage<RegUserPreferencesPage>());
                // Second step without account creation is the mode used to complete a social
                // profile.
                Assert.True(step2.SecondStep && !step2.CreatingAccount);
                await _app.OnMain(() =>
                {
                    // On this path a taken username is expected to give the generic error, not the
                    // username-exists text of the password path.
                    step2.Username = taken;
                    step2.CompleteRegistrationCommand.Execute();
                });
                await _app.WaitUntil(() => step2.ThereIsAnError, "the taken username");
                Assert.Equal(AppFixture.Resolve<ILanguageConverter>().Convert("_genericRegError"), step2.ErrorText);
                var name = "soc" + Guid.NewGuid().ToString("N").Substring(0, 10);
                await _app.OnMain(() =>
                {
                    step2.Username = name;
                    step2.CompleteRegistrationCommand.Execute();
                });
                // The new session must be the social user, matched by GoogleId, after the second
                // attempt with a free name.
                await _app.WaitUntil(() => _cloud.LoggedUser?.GoogleId == googleId, "the social user signed in", 60);
                await _app.WaitUntil(OnHome, "home after registering");
                var row = (await Users()).Single(u => (string)u["GoogleId"] == googleId);
                // The row must carry the free username and the step 1 choices, not the taken one.
                Assert.Equal((name, "en-US", Net), ((string)row["Username"], (string)row["CountryCode"], (string)row["BibleId"]));
            }
            finally
            {
                OAuthLoginPresenter.BrowserAccount = null;
                await _app.OnMain(() => _props.DeleteLoggedWith());
            }
            await SignOut();
        }

        [Fact]
        public async Task GoogleOnStepTwoWithoutTheProvidersProfileSignsNobodyIn()
        {
            await SignOut();
            await GoogleOnStepTwo();
            await SignOut();
        }

        [Fact]
        public async Task ANewStartAfterAGoogleAttemptSignsInTheUserWhoSignedInSince()
        {
            await SignOut();
            await GoogleOnStepTwo();
            // GoogleOnStepTwo already ends with nobody signed in, so signing out first is skipped.
            var user = await _app.SignInNewUser(signOutFirst: false);
            // A new launch: the sign-in saved on the device, no session in memory.
            await _app.OnMain(() =>
            {
                _cloud.Client.CurrentUser = null;
                _cloud.LoggedUser = null;
            });
            // Calls LoginAsync directly; it must restore the user saved after the Google attempt,
            // not anything left from that attempt.
            await _app.OnMain(() => _cloud.LoginAsync());
            Assert.Equal(user.Id, _cloud.LoggedUser?.Id);
            await SignOut();
        }

        /// <summary>Step 2 of a new registration with Google, whose profile is not on this machine; ends on home.</summary>
        private async Task GoogleOnStepTwo()
        {
            // The returned username is not used.
            await SignUp();
            // A device on which no Google id was ever stored.
            File.Delete(Path.Combine(FileSystem.AppDataDirectory, "securestorage.json"));
            // Opens step 2 directly with the same choices step 1 would pass on.
            await _app.OnMain(() => AppFixture.Resolve<INavigationController>().GoToUserProfileCreation("en-US", "en", Net));
            var step2 = Vm<RegUserPreferencesViewModel>(await _app.WaitForPage<RegUserPreferencesPage>());
            OAuthLoginPresenter.BrowserAccount = new Account("gia", new Dictionary<string, string> { ["access_token"] = "google-nobody" });
            try
            {
                await _app.OnMain(() => step2.GoogleSignupCommand.Execute());
                // Allows 60 s for the failed Google round trip to reach the error.
                await _app.WaitUntil(() => step2.ThereIsAnError, "the generic error", 60);
                Assert.Null(_cloud.LoggedUser);
            }
            finally
            {
                OAuthLoginPresenter.BrowserAccount = null;
            }
            // Closing step 2 returns to home, where the callers continue.
            await _app.OnMain(() => step2.CloseCommand.Execute());
            await _app.WaitUntil(OnHome, "home after leaving the registration");
        }

        [Fact]
        public async Task SignOutReturnsTheProfileToGuest()
        {
            await _app.SignInNewUser();
            var profile = await ProfileTab();
            // SignInNewUser always signs up with first name Ann and surname Lee.
            Assert.Equal("Ann Lee", await _app.OnMain(() => profile.FullName));
            // TestAuthCommand makes an authorised call; "Authorized" while signed in and "ERROR"
            // after signing out show that the session is really gone.
            await _app.OnMain(() => profile.TestAuthCommand.Execute());
            await _app.WaitUntil(() => profile.TestResult == "Authorized", "the signed-in call");
            await _app.OnMain(() => profile.LogoutCommand.Execute());
            await _app.WaitUntil(() => _cloud.LoggedUser == null, "the sign-out");
            // Signing out must clear the local flag, the stored token and the name shown on the
            // profile.
            Assert.False(_props.IsLoggedUser());
            Assert.Null(await _app.OnMain(() => AppFixture.Resolve<ILoginProvider>().RetrieveTokenFromSecureStore()));
            Assert.Equal(AppFixture.Resolve<ILanguageConverter>().Convert("lblGuest"), await _app.OnMain(() => profile.FullName));
            await _app.OnMain(() => profile.TestAuthCommand.Execute());
            await _app.WaitUntil(() => profile.TestResult == "ERROR", "the refused call");
        }

        [Fact]
        public async Task DeleteAccountRemovesTheUserAndItsSignIn()
        {
            var user = await _app.SignInNewUser();
            var profile = await ProfileTab();
            await _app.OnMain(() => profile.DeleteAccountCommand.Execute());
            await _app.WaitUntil(() => _cloud.LoggedUser == null, "the sign-out after deleting");
            // The user's id must be gone from the table.
            Assert.DoesNotContain(await Users(), u => (string)u["id"] == user.Id);
            // After deletion the old credentials fail like an unknown user: (false, true, false).
            Assert.Equal((false, true, false), await TrySignIn(user.Username, "Secret-123"));
        }

        /// <summary>
        /// ShownPage descends into the home page's current tab, a NavigationPage, and then its
        /// current page, so a tab page's Parent.Parent is the HomePage.
        /// </summary>
        private static bool OnHome() => AppFixture.ShownPage is HomePage || AppFixture.ShownPage?.Parent?.Parent is HomePage;

        /// <summary>
        /// Throws InvalidCastException if the page is bound to another view model type.
        /// </summary>
        private static T Vm<T>(Page page) => (T)((BindableObject)page).BindingContext;

        /// <summary>
        /// Loads every row of the User table as a JArray.
        /// </summary>
        private static async Task<JArray> Users() => JArray.Load(new JsonTextReader(new StringReader(await _http.GetStringAsync(Constants.AppServiceUrl + "/tables/User")))
        {
            // Keeps date values as strings so callers parse them with their offset.
            DateParseHandling = DateParseHandling.None
        });

        /// <summary>
        /// Unlike AppFixture.SignOut, this calls Logout even when nobody is signed in.
        /// </summary>
        private async Task SignOut()
        {
            await _app.EnsureHome();
            await _app.OnMain(() => _cloud.Logout());
        }

        /// <summary>A new user with password Secret-123 and email {username}@example.org; returns the username.</summary>
        private async Task<string> SignUp()
        {
            var name = "user" + Guid.NewGuid().ToString("N").Substring(0, 10);
            var result = await _app.OnMain(() => _cloud.SignUp(new Dictionary<string, string>
            {
                ["countryCode"] = "en-US", ["appLanguageCode"] = "en", ["bibleId"] = Net,
                ["firstName"] = "Ann", ["surname"] = "Lee", ["username"] = name, ["email"] = name + "@example.org", ["password"] = "Secret-123",
            }));
            // Fails the calling test right here if the backend refuses the sign-up.
            Assert.Equal(SignUpResult.Success, result.ResultCode);
            return name;
        }

        /// <summary>Signs in on a new login page, closes it and returns the outcome and the field marks.</summary>
        private async Task<(bool Username, bool Password, bool Reset)> TrySignIn(string username, string password)
        {
            // Opens a fresh login page on every call, so the field marks from one attempt do not
            // carry into the next.
            var login = await _app.ShowLogin();
            await _app.OnMain(() =>
            {
                login.Username = username;
                login.Password = password;
            });
            var ok = await _app.OnMain(() => login.SignIn());
            // Every case routed through here must fail.
            Assert.False(ok);
            await _app.OnMain(() => login.CancelLoginCommand.Execute());
            await _app.WaitUntil(OnHome, "home after closing the login page");
            // The marks are read from the view model after its page has closed, so cancelling must
            // not reset them.
            return (login.IsUsernameValid, login.IsPasswordValid, login.ShowPasswordReset);
        }

        private async Task<RegBiblePreferencesViewModel> Step1()
        {
            var step1 = Vm<RegBiblePreferencesViewModel>(await _app.WaitForPage<RegBiblePreferencesPage>());
            // Waits for both the choices and the default Bible to load, so callers can read the
            // lists and the selection at once.
            await _app.WaitUntil(() => step1.Initialized && step1.SelectedBible != null, "the registration choices");
            return step1;
        }

        private async Task<ProfileTabViewModel> ProfileTab()
        {
            var home = await _app.EnsureHome();
            // Index 3 is the profile tab, as HomeSwitchesTabOnGoToHomePageTabMessage checks.
            return await _app.OnMain(() => Vm<ProfileTabViewModel>(((NavigationPage)home.Children[3]).CurrentPage));
        }

        /// <summary>The fields lose focus, as the platform reports it, which runs the page's validators.</summary>
        private Task Blur(Page page, params string[] fields) => _app.OnMain(() =>
        {
            // Finds each EntryField by x:Name, throwing if a name is missing, and sets IsFocused
            // true then false through its read-only key, as a renderer would, so the entry raises
            // its focus and unfocus events.
            foreach (var entry in fields.Select(f => page.FindByName<EntryField>(f).BaseEntry))
            {
                ((IElementController)entry).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
                ((IElementController)entry).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
            }
        });
    }
}
