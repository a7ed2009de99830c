// Stand-in for Xamarin.Auth (not the real library): the OAuth 2 sign-in flow. The login presenter stands in for
// the browser: the device has no user at a browser, so a sign-in is cancelled (Completed with
// IsAuthenticated=false) unless a test has put the account the user signs in with into
// OAuthLoginPresenter.BrowserAccount. A redirect handed to OnPageLoading (as the app's URL-scheme
// interceptors do) is read as the real flow reads it: a token, a code to exchange, or an error.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Xamarin.Auth
{
    public class AuthenticatorCompletedEventArgs : EventArgs
    {
        public AuthenticatorCompletedEventArgs(Account account)
        {
            Account = account;
        }

        public Account Account { get; }

        public bool IsAuthenticated => Account != null;
    }

    public class AuthenticatorErrorEventArgs : EventArgs
    {
        public AuthenticatorErrorEventArgs(string message, Exception exception = null)
        {
            Message = message;
            Exception = exception;
        }

        public string Message { get; }

        public Exception Exception { get; }
    }

    public static class CustomTabsConfiguration
    {
        public static string CustomTabsClosingMessage { get; set; }
    }

    public class OAuth2Authenticator
    {
        private readonly string _clientSecret;
        private readonly Uri _accessTokenUrl;
        private readonly Func<IDictionary<string, string>, Task<string>> _getUsernameAsync;

        public OAuth2Authenticator(string clientId, string scope, Uri authorizeUrl, Uri redirectUrl,
            Func<IDictionary<string, string>, Task<string>> getUsernameAsync = null, bool isUsingNativeUI = false)
            : this(clientId, null, scope, authorizeUrl, redirectUrl, null, getUsernameAsync, isUsingNativeUI)
        {
        }

        public OAuth2Authenticator(string clientId, string clientSecret, string scope, Uri authorizeUrl, Uri redirectUrl,
            Uri accessTokenUrl, Func<IDictionary<string, string>, Task<string>> getUsernameAsync = null, bool isUsingNativeUI = false)
        {
            ClientId = clientId;
            _clientSecret = clientSecret;
            Scope = scope;
            AuthorizeUrl = authorizeUrl;
            RedirectUrl = redirectUrl;
            _accessTokenUrl = accessTokenUrl;
            _getUsernameAsync = getUsernameAsync;
            IsUsingNativeUI = isUsingNativeUI;
        }

        public event EventHandler<AuthenticatorCompletedEventArgs> Completed;

        public event EventHandler<AuthenticatorErrorEventArgs> Error;

        public string ClientId { get; }
        public string Scope { get; }
        public Uri AuthorizeUrl { get; }
        public Uri RedirectUrl { get; }
        public bool IsUsingNativeUI { get; }

        public Uri GetInitialUrl()
        {
            var responseType = _accessTokenUrl == null ? "token" : "code";
            var query = $"client_id={Uri.EscapeDataString(ClientId ?? "")}&redirect_uri={Uri.EscapeDataString(RedirectUrl?.AbsoluteUri ?? "")}"
                + $"&response_type={responseType}&scope={Uri.EscapeDataString(Scope ?? "")}";
            return new Uri(AuthorizeUrl.AbsoluteUri + (AuthorizeUrl.Query.Length > 0 ? "&" : "?") + query);
        }

        public virtual void OnPageLoading(Uri url)
        {
            _ = ReadRedirectAsync(url);
        }

        public void OnSucceeded(Account account)
        {
            Completed?.Invoke(this, new AuthenticatorCompletedEventArgs(account));
        }

        public void OnCancelled()
        {
            Completed?.Invoke(this, new AuthenticatorCompletedEventArgs(null));
        }

        public void OnError(string message, Exception exception = null)
        {
            Error?.Invoke(this, new AuthenticatorErrorEventArgs(message, exception));
        }

        private async Task ReadRedirectAsync(Uri url)
        {
            try
            {
                var values = ParseForm(url.Query).Concat(ParseForm(url.Fragment)).GroupBy(p => p.Key).ToDictionary(g => g.Key, g => g.Last().Value);
                if (values.TryGetValue("error", out var error))
                {
                    OnError(values.TryGetValue("error_description", out var description) ? description : error);
                    return;
                }
                if (!values.ContainsKey("access_token") && values.TryGetValue("code", out var code) && _accessTokenUrl != null)
                {
                    values = await RequestAccessTokenAsync(code);
                }
                if (!values.ContainsKey("access_token"))
                {
                    return;
                }
                var username = _getUsernameAsync == null ? string.Empty : await _getUsernameAsync(values);
                OnSucceeded(new Account(username, values));
            }
            catch (Exception e)
            {
                OnError(e.Message, e);
            }
        }

        private async Task<Dictionary<string, string>> RequestAccessTokenAsync(string code)
        {
            var form = new Dictionary<string, string>
            {
                ["grant_type"] = "authorization_code",
                ["code"] = code,
                ["redirect_uri"] = RedirectUrl?.AbsoluteUri,
                ["client_id"] = ClientId
            };
            if (_clientSecret != null)
            {
                form["client_secret"] = _clientSecret;
            }
            using (var http = new HttpClient())
            using (var response = await http.PostAsync(_accessTokenUrl, new FormUrlEncodedContent(form)))
            {
                var text = await response.Content.ReadAsStringAsync();
                response.EnsureSuccessStatusCode();
                return JsonConvert.DeserializeObject<Dictionary<string, object>>(text)
                    .ToDictionary(p => p.Key, p => p.Value?.ToString());
            }
        }

        private static IEnumerable<KeyValuePair<string, string>> ParseForm(string part)
        {
            return part.TrimStart('?', '#').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Split(new[] { '=' }, 2))
                .Select(p => new KeyValuePair<string, string>(Uri.UnescapeDataString(p[0]), p.Length > 1 ? Uri.UnescapeDataString(p[1].Replace('+', ' ')) : string.Empty));
        }
    }
}

namespace Xamarin.Auth.Presenters
{
    public class OAuthLoginPresenter
    {
        // The account the user at the browser signs in with; null means the user closes the browser.
        public static Account BrowserAccount { get; set; }

        /// <summary>
        /// Opens no browser and raises Completed before returning, with a copy of BrowserAccount,
        /// or as cancelled when it is null. The library instead shows the sign-in page and
        /// completes later from the redirect.
        /// </summary>
        public void Login(OAuth2Authenticator authenticator)
        {
            Console.WriteLine($"Browser: sign-in page {authenticator.GetInitialUrl()}");
            var account = BrowserAccount;
            if (account == null)
            {
                authenticator.OnCancelled();
            }
            else
            {
                authenticator.OnSucceeded(new Account(account.Username, account.Properties));
            }
        }
    }
}
