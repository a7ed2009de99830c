using System;
using System.Threading.Tasks;
using Selsavia.Core;
using Selsavia.Core.Interfaces;
using Selsavia.Core.Models;
using Xamarin.Auth;
using Xamarin.Auth.Presenters;

namespace Selsavia.Repositories
{
    /// <summary>
    /// Google sign-in in the browser; the redirect comes back through CustomGoogleUrlSchemeInterceptorActivity into Auth.
    /// </summary>
    public class GoogleAuthRepository : IGoogleAuthRepository
    {
        public static OAuth2Authenticator Auth { get; private set; }

        public async Task<GoogleOAuthToken> GetGoogleToken()
        {
            Auth = new OAuth2Authenticator("your-google-client-id", "openid email profile", new Uri(Constants.AppServiceUrl + "/oauth2/google/authorize"),
                new Uri("com.googleusercontent.apps.your-google-client-id:/oauth2redirect"), null, true);
            var account = await OAuthSignIn.SignInAsync(Auth);
            return account == null ? null : new GoogleOAuthToken
            {
                TokenType = account.Properties.TryGetValue("token_type", out var type) ? type : "Bearer",
                AccessToken = account.Properties["access_token"],
                RefreshToken = account.Properties.TryGetValue("refresh_token", out var refresh) ? refresh : null,
            };
        }

        // The tokens handed out here do not expire, so an account stays as it is.
        public Task<Account> RefreshAccount(Account account) => Task.FromResult(account);
    }

    /// <summary>
    /// Facebook sign-in in the browser; the redirect comes back through CustomFBUrlSchemeInterceptorActivity into Auth.
    /// </summary>
    public class FacebookAuthRepository : IFacebookAuthRepository
    {
        public static OAuth2Authenticator Auth { get; private set; }

        public async Task<FacebookOAuthToken> GetFacebookToken()
        {
            Auth = new OAuth2Authenticator("000000000000000", "email public_profile", new Uri(Constants.AppServiceUrl + "/oauth2/facebook/authorize"),
                new Uri("fb000000000000000://authorize"), null, true);
            var account = await OAuthSignIn.SignInAsync(Auth);
            return account == null ? null : new FacebookOAuthToken { AccessToken = account.Properties["access_token"] };
        }

        public Task<Account> RefreshAccount(Account account) => Task.FromResult(account);
    }

    internal static class OAuthSignIn
    {
        /// <summary>
        /// Null when the user cancels, the provider answers an error, or no access token comes back.
        /// </summary>
        public static Task<Account> SignInAsync(OAuth2Authenticator auth)
        {
            var done = new TaskCompletionSource<Account>(TaskCreationOptions.RunContinuationsAsynchronously);
            auth.Completed += (sender, e) => done.TrySetResult(e.IsAuthenticated && e.Account.Properties.ContainsKey("access_token") ? e.Account : null);
            auth.Error += (sender, e) => done.TrySetResult(null);
            new OAuthLoginPresenter().Login(auth);
            return done.Task;
        }
    }
}
