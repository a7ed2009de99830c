/*
 * Signs a user in through Google or Facebook and maps the provider profile into a User. Each
 * sign-up gets an OAuth token from its auth repository and records the provider name with the
 * local properties service. It then fetches the profile over HTTP with that token, copies its
 * fields, and keeps the provider's user id in secure storage. A null token or a failed profile
 * fetch returns null. Because the provider name is stored before the fetch, it stays set even when
 * the fetch fails.
 */
using Selsavia.Core.Interfaces;
using Selsavia.Core.Models;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Selsavia.Core.Services
{
    public class LoginWithService : ILoginWithService
    {
        /// <summary>
        /// Provider names passed to SetLoggedWith to record which login was used.
        /// </summary>
        public const string GOOGLE = "Google";
        public const string FB = "Facebook";
        public const string AD = "B2CAD";

        private readonly ILocalPropertiesService _localPropertiesService;
        private readonly IGoogleAuthRepository _googleAuthRepo;
        private readonly IFacebookAuthRepository _fbAuthRepo;

        public LoginWithService(ILocalPropertiesService localPropertiesService, IGoogleAuthRepository googleAuthRepo, IFacebookAuthRepository fbAuthRepo)
        {
            _localPropertiesService = localPropertiesService;
            _googleAuthRepo = googleAuthRepo;
            _fbAuthRepo = fbAuthRepo;
        }

        public async Task<User> SignUpWithFacebook()
        {
            FacebookOAuthToken token = await _fbAuthRepo.GetFacebookToken();
            if (token == null)
            {
                return null;
            }
            await _localPropertiesService.SetLoggedWith(FB);
            User userObj = new User();

            var userProfile = await GetProfileAsync(token.AccessToken);
            if (userProfile != null)
            {
                userObj.FacebookId = userProfile.Id;
                userObj.FirstName = userProfile.First_Name;
                // The middle name joins the first name: "Ana" and "Maria" give "Ana Maria". A null
                // or empty middle name leaves "Ana".
                if (!string.IsNullOrEmpty(userProfile.Middle_Name))
                {
                    userObj.FirstName += " " + userProfile.Middle_Name;
                }
                userObj.Surname = userProfile.Last_Name;
                userObj.Email = userProfile.Email;
                // Keeps the Facebook id under the key FacebookId in the platform's secure storage.
                await SecureStorage.SetAsync("FacebookId", userObj.FacebookId);
            }
            else
            {
                return null;
            }
            return userObj;
        }

        public async Task<User> SignUpWithGoogle()
        {
            GoogleOAuthToken token = await _googleAuthRepo.GetGoogleToken();
            if (token == null)
            {
                return null;
            }

            User userObj = new User();
            await _localPropertiesService.SetLoggedWith(GOOGLE);
            // The two-argument overload sends the token in an Authorization header built from its
            // type and value, for example "Bearer" followed by the access token.
            var userProfile = await GetProfileAsync(token.TokenType, token.AccessToken);
            if (userProfile != null)
            {
                userObj.GoogleId = userProfile.Id;
                userObj.FirstName = userProfile.Given_Name;
                userObj.Surname = userProfile.Family_Name;
                userObj.Email = userProfile.Email;
                await SecureStorage.SetAsync("GoogleId", userObj.GoogleId);
            }
            else
            {
                return null;
            }
            return userObj;
        }

        private async Task<GoogleProfile> GetProfileAsync(string tokenType, string accessToken)
        {
            // Any failure, such as a network error or JSON that cannot be parsed, returns null,
            // and the sign-up then returns null too.
            try
            {
                var authHeaderValue = new AuthenticationHeaderValue(tokenType, accessToken);
                var http = new HttpClient { DefaultRequestHeaders = { Authorization = authHeaderValue } };
                var response = await http.GetStringAsync(new Uri("https://www.googleapis.com/oauth2/v2/userinfo"));
                // Newtonsoft matches the JSON keys to GoogleProfile's property names without
                // regard to case.
                return JsonConvert.DeserializeObject<GoogleProfile>(response);
            }
            catch (Exception e) {
                return null;
            }
        }

        private async Task<FacebookProfile> GetProfileAsync(string accessToken)
        {
            try
            {
                var http = new HttpClient();
                // Facebook takes the access token in the query string, and only the listed profile
                // fields are requested.
                var response = await http.GetStringAsync(new Uri("https://graph.facebook.com/v4.0/me?fields=email,first_name,middle_name,last_name,picture&access_token=" + accessToken));
                return JsonConvert.DeserializeObject<FacebookProfile>(response);
            }
            catch (Exception e)
            {
                return null;
            }
        }
    }
}
