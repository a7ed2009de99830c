/*
 * Signs users in to an Azure Mobile Services client, either through Azure Active Directory with
 * the context given to Init or through Google with the application context. It keeps the resulting
 * token in a Xamarin.Auth AccountStore under the service id videos. Init must run before
 * LoginAsync and the token store methods, because it sets both RootView and AccountStore, which
 * are null until then.
 */
using Android.App;
using Android.Content;
using Selsavia.Core.Interfaces;
using Microsoft.WindowsAzure.MobileServices;
using System.Threading.Tasks;
using Xamarin.Auth;

namespace Selsavia.Droid.Services
{
    public class DroidLoginProvider : ILoginProvider
    {
        public Task<MobileServiceUser> LoginAsync(MobileServiceClient client)
        {
            return client.LoginAsync(RootView, MobileServiceAuthenticationProvider.WindowsAzureActiveDirectory,"https");
        }

        public Task<MobileServiceUser> GoogleLoginAsync(MobileServiceClient client)
        {
            // This returns a null task rather than a faulted one, so callers must check for null
            // before awaiting.
            if (Application.Context == null)
                return null;

            try
            {
                return client.LoginAsync(Application.Context,MobileServiceAuthenticationProvider.Google, "https");
            }
            catch (Java.Lang.Exception e)
            {
                // Only a Java exception thrown while the call starts lands here, and it also
                // yields null instead of a task. Failures inside the returned task reach whoever
                // awaits it.
                return null;
            }
        }

        public Context RootView { get; private set; }
        public AccountStore AccountStore { get; private set; }

        private readonly string AccountStoreId = "videos";

        public void Init(Context context)
        {
            RootView = context;
            AccountStore = AccountStore.Create(context);
        }

        // Helpers used for caching provider token locally.
        public void RemoveTokenFromSecureStore()
        {

            var accounts = AccountStore.FindAccountsForService(AccountStoreId);
            // A null result means nothing is stored. Otherwise every account under this service id
            // is deleted.
            if (accounts != null)
            {
                foreach (var account in accounts)
                {
                    AccountStore.Delete(account, AccountStoreId);
                }
            }
        }

        public MobileServiceUser RetrieveTokenFromSecureStore()
        {
            var accounts = AccountStore.FindAccountsForService(AccountStoreId);
            if (accounts != null)
            {
                foreach (var account in accounts)
                {
                    // The first account carrying a token property wins. Its username becomes the
                    // user id, which matches how StoreTokenInSecureStore saves it.
                    if (account.Properties.TryGetValue("token", out string token))
                        return new MobileServiceUser(account.Username)
                        {
                            MobileServiceAuthenticationToken = token
                        };
                }
            }
            return null;
        }

        public void StoreTokenInSecureStore(MobileServiceUser user)
        {
            // The user id becomes the account name, and the token goes into the token property
            // that RetrieveTokenFromSecureStore reads back.
            var account = new Account(user.UserId);
            account.Properties.Add("token", user.MobileServiceAuthenticationToken);
            AccountStore.Save(account, AccountStoreId);
        }

    }
}
