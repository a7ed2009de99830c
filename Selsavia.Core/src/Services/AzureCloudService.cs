/*
 * Wraps one MobileServiceClient and adds sign-in on top of it. Every provider login passes through
 * Remember, which makes the result the client's current user and replaces the token kept in secure
 * storage. LoginAsync tries the held session, then the stored token, then the provider recorded in
 * local properties. It then looks up the User row that matches that provider's id. The offline
 * SQLite store is opened on a background task started by the constructor, and GetSyncTable waits
 * for that task.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.MobileServices;
using Microsoft.WindowsAzure.MobileServices.SQLiteStore;
using Microsoft.WindowsAzure.MobileServices.Sync;
using MvvmCross.Plugin.File;
using MvvmCross.Plugin.Messenger;
using Newtonsoft.Json.Linq;
using Selsavia.CommonDatas;
using Selsavia.Core.Interfaces;
using Selsavia.Core.Messages;
using Selsavia.Core.Models;
using Selsavia.Core.Utility;
using Xamarin.Essentials;

namespace Selsavia.Core.Services
{
    /// <summary>
    /// The app's session with its App Service: sign-in (credentials, social tokens, the platform
    /// provider), the signed-in User row, online tables and the offline sync store.
    /// </summary>
    public class AzureCloudService : ICloudService
    {
        private readonly ILoginProvider _loginProvider;
        private readonly ILocalPropertiesService _localPropertiesService;
        private readonly ILoginWithService _loginWithService;
        private readonly IGoogleAuthRepository _googleAuthRepo;
        private readonly IFacebookAuthRepository _facebookAuthRepo;
        private readonly IMvxMessenger _messenger;
        /// <summary>
        /// This task completes when store setup ends, whether setup worked or not, because
        /// InitializeStoreAsync catches its own errors.
        /// </summary>
        private readonly Task _storeReady;
        private User _loggedUser;

        public AzureCloudService(ILoginProvider loginProvider, ILocalPropertiesService localPropertiesService, ILoginWithService loginWithService,
            IGoogleAuthRepository googleAuthRepo, IFacebookAuthRepository facebookAuthRepo, IMvxMessenger messenger, IMvxFileStore fileStore)
        {
            _loginProvider = loginProvider;
            _localPropertiesService = localPropertiesService;
            _loginWithService = loginWithService;
            _googleAuthRepo = googleAuthRepo;
            _facebookAuthRepo = facebookAuthRepo;
            _messenger = messenger;
            // The handler is given this service so that a 401 response to a signed request can
            // call Logout on it.
            Client = new MobileServiceClient(Constants.AppServiceUrl, new AuthenticationDelegatingHandler(this));
            var storePath = fileStore.NativePath("localstore.db");
            // Client is assigned before the task starts, and the task needs it. Task.Run keeps the
            // database opening off the constructor's thread.
            _storeReady = Task.Run(() => InitializeStoreAsync(storePath));
        }

        public MobileServiceClient Client { get; }

        /// <summary>
        /// This is a one-permit semaphore exposed to callers, so only one holder runs at a time.
        /// </summary>
        public SemaphoreSlim Lock { get; } = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Remembered on the device as the last user; a new sign-in is announced.
        /// </summary>
        public User LoggedUser
        {
            get => _loggedUser;
            set
            {
                // The check is taken before assigning. Only a change from no user to a user
                // publishes the message, so a switch from one user to another, or a reset to null,
                // does not.
                var signedIn = _loggedUser == null && value != null;
                _loggedUser = value;
                if (value != null)
                {
                    // The setter can't await, so saving is fire-and-forget. Setting null leaves
                    // the stored last user in place.
                    _ = _localPropertiesService.SetLastUser(value);
                }
                if (signedIn)
                {
                    _messenger.Publish(new UserLoggedInEventMessage(this));
                }
            }
        }

        private async Task InitializeStoreAsync(string path)
        {
            try
            {
                var store = new MobileServiceSQLiteStore(path);
                store.DefineTable<Like>();
                store.DefineTable<UserActivity>();
                // Only Like and UserActivity get local tables; both must be defined before
                // InitializeAsync.
                await Client.SyncContext.InitializeAsync(store);
            }
            catch (Exception e)
            {
                // A failure is only logged, so _storeReady still completes normally.
                Debug.WriteLine("Sync store: " + e.Message);
            }
        }

        public IMobileServiceSyncTable<T> GetSyncTable<T>() where T : TableData
        {
            // This blocks the calling thread until store setup has finished; after that, it
            // returns immediately.
            _storeReady.GetAwaiter().GetResult();
            return Client.GetSyncTable<T>();
        }

        public ICloudTable<T> GetTable<T>() where T : TableData
        {
            // Each call builds a new wrapper; nothing is cached.
            return new AzureCloudTable<T>(Client);
        }

        public async Task<bool> CallDummyAuth()
        {
            try
            {
                await Client.InvokeApiAsync<JToken>("DummyAuth", HttpMethod.Get, null);
                return true;
            }
            catch (MobileServiceInvalidOperationException)
            {
                // Only an error answer from the server gives false. Other exceptions, such as
                // network failures, reach the caller.
                return false;
            }
        }

        public async Task<SignUpResult> SignUp(IDictionary<string, string> user)
        {
            try
            {
                // A null answer and any exception both become APIError, so callers need only check
                // ResultCode.
                return await Client.InvokeApiAsync<IDictionary<string, string>, SignUpResult>("SignUp", user, HttpMethod.Post, null)
                    ?? new SignUpResult { ResultCode = SignUpResult.APIError };
            }
            catch (Exception e)
            {
                Debug.WriteLine("SignUp: " + e.Message);
                return new SignUpResult { ResultCode = SignUpResult.APIError };
            }
        }

        /// <summary>
        /// The social profile, with the app signed in to the backend by the same provider.
        /// </summary>
        public async Task<User> SignUpWithGoogle()
        {
            var user = await _loginWithService.SignUpWithGoogle();
            if (user != null)
            {
                // The backend login's result is not checked, so the profile is returned even if
                // this login gives null.
                await LoginWithGoogleAsync();
            }
            return user;
        }

        public async Task<User> SignUpWithFacebook()
        {
            var user = await _loginWithService.SignUpWithFacebook();
            if (user != null)
            {
                await LoginWithFacebookAsync();
            }
            return user;
        }

        public async Task<MobileServiceUser> LoginWithB2CADAsync()
        {
            // Remember passes a null result through untouched.
            return Remember(await _loginProvider.LoginAsync(Client));
        }

        public async Task<MobileServiceUser> LoginWithGoogleAsync()
        {
            var token = await _googleAuthRepo.GetGoogleToken();
            // Without a token, the backend is never called and the result is null.
            return token == null ? null : Remember(await Client.LoginAsync(MobileServiceAuthenticationProvider.Google, new JObject { ["access_token"] = token.AccessToken }));
        }

        public async Task<MobileServiceUser> LoginWithFacebookAsync()
        {
            var token = await _facebookAuthRepo.GetFacebookToken();
            return token == null ? null : Remember(await Client.LoginAsync(MobileServiceAuthenticationProvider.Facebook, new JObject { ["access_token"] = token.AccessToken }));
        }

        /// <summary>
        /// Signs in with the session already held, else the stored token, else the provider the user
        /// last chose; then loads the User row (the last user when the server can't be reached).
        /// Null when there is no sign-in.
        /// </summary>
        public async Task<MobileServiceUser> LoginAsync()
        {
            try
            {
                if (Client.CurrentUser == null)
                {
                    // This restores the token that Remember stored on an earlier run.
                    Client.CurrentUser = _loginProvider.RetrieveTokenFromSecureStore();
                }
                if (Client.CurrentUser == null)
                {
                    // Any value other than GOOGLE or FB, including AD from a credential sign-in,
                    // falls through to the platform login provider.
                    switch (_localPropertiesService.GetLoggedWith())
                    {
                        case LoginWithService.GOOGLE:
                            await LoginWithGoogleAsync();
                            break;
                        case LoginWithService.FB:
                            await LoginWithFacebookAsync();
                            break;
                        default:
                            await LoginWithB2CADAsync();
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                // Errors from any of the attempts are swallowed; whether Client.CurrentUser is set
                // decides the result.
                Debug.WriteLine("Login: " + e.Message);
            }
            if (Client.CurrentUser == null)
            {
                return null;
            }
            try
            {
                // "?? LoggedUser" keeps the held user when no row matches. Reassigning the same
                // user saves it again but publishes nothing.
                LoggedUser = await FindSignedInUserAsync() ?? LoggedUser;
            }
            catch (Exception e)
            {
                Debug.WriteLine("Login user: " + e.Message);
                // The device's last user is used only when no user is held yet. Setting it counts
                // as a sign-in and publishes the message.
                if (LoggedUser == null && _localPropertiesService.IsThereLastUser())
                {
                    LoggedUser = _localPropertiesService.GetLastUser();
                }
            }
            // The session is returned even when no User row was found, so LoggedUser can still be
            // null here.
            return Client.CurrentUser;
        }

        private async Task<User> FindSignedInUserAsync()
        {
            var userTable = GetTable<User>();
            List<User> found;
            switch (_localPropertiesService.GetLoggedWith())
            {
                case LoginWithService.GOOGLE:
                    var googleId = await SecureStorage.GetAsync("GoogleId");
                    // A missing stored id gives an empty list, so the lookup returns null instead
                    // of querying.
                    found = googleId == null ? new List<User>() : await userTable.ReadItemsAsyncWhere(u => u.GoogleId == googleId);
                    break;
                case LoginWithService.FB:
                    var facebookId = await SecureStorage.GetAsync("FacebookId");
                    found = facebookId == null ? new List<User>() : await userTable.ReadItemsAsyncWhere(u => u.FacebookId == facebookId);
                    break;
                default:
                    // The id is copied into a local so the query expression captures a plain
                    // string.
                    var b2cId = Client.CurrentUser.UserId;
                    found = await userTable.ReadItemsAsyncWhere(u => u.B2CId == b2cId);
                    break;
            }
            return found.FirstOrDefault();
        }

        private MobileServiceUser Remember(MobileServiceUser user)
        {
            if (user != null)
            {
                Client.CurrentUser = user;
                // Removing first means the secure store ends up holding only this user's token.
                _loginProvider.RemoveTokenFromSecureStore();
                _loginProvider.StoreTokenInSecureStore(user);
            }
            return user;
        }

        /// <summary>
        /// POST /api/SignIn; on success the client carries the returned token and the sign-in is
        /// remembered. The caller loads the User row by AuthId.
        /// </summary>
        public async Task<AuthorizationResult> LoginWithCredentialsAsync(string username, string password)
        {
            var body = new Dictionary<string, string>
            {
                [username.Contains("@") ? "email" : "username"] = username,
                ["password"] = password
            };
            // A new session: an old (possibly expired) token is not sent along.
            Client.CurrentUser = null;
            // Server errors reach the caller as exceptions. An answer with Error set, or without a
            // token, leaves the client with no current user.
            var result = await Client.InvokeApiAsync<Dictionary<string, string>, AuthorizationResult>("SignIn", body, HttpMethod.Post, null);
            if (string.IsNullOrEmpty(result.Error) && !string.IsNullOrEmpty(result.AuthToken))
            {
                // AuthId becomes the client's user id, so the default branch of
                // FindSignedInUserAsync matches it against B2CId.
                Remember(new MobileServiceUser(result.AuthId) { MobileServiceAuthenticationToken = result.AuthToken });
                // Recording AD sends the next LoginAsync without a stored token down the default
                // branch.
                await _localPropertiesService.SetLoggedWith(LoginWithService.AD);
            }
            return result;
        }

        public async Task Logout()
        {
            // Order: server logout, then token removal, then the provider record, then LoggedUser.
            // Clearing the user publishes nothing and keeps the stored last user.
            await Client.LogoutAsync();
            _loginProvider.RemoveTokenFromSecureStore();
            await _localPropertiesService.DeleteLoggedWith();
            LoggedUser = null;
        }

        public Task LogoutAsync()
        {
            return Logout();
        }

        public async Task<AppServiceIdentity> GetIdentityAsync()
        {
            var identities = await Client.InvokeApiAsync<List<AppServiceIdentity>>("/.auth/me", HttpMethod.Get, null);
            // Gives the first identity, or null when the list is empty or missing.
            return identities?.FirstOrDefault();
        }

        /// <summary>
        /// The backend removes the signed-in user's row and credential; the device then signs out.
        /// </summary>
        public async Task<bool> DeleteAccount()
        {
            // The device signs out only when the backend answers true.
            var deleted = await Client.InvokeApiAsync<bool>("DeleteAccount", HttpMethod.Delete, null);
            if (deleted)
            {
                await Logout();
            }
            return deleted;
        }
    }
}
