/*
 * Gets the signed-in Google account's email address. It sends the given token type and access
 * token as the Authorization header to the userinfo endpoint, then deserializes the JSON body into
 * GoogleEmail and returns Data.Email.
 */
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace Selsavia.Services
{
    public class GoogleService
    {
        public async Task<string> GetEmailAsync(string tokenType, string accessToken)
        {
            HttpClient client = new HttpClient();
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(tokenType, accessToken);

            // GetStringAsync throws HttpRequestException on a non-success status, so a rejected
            // token reaches the caller as an exception rather than as an empty email.
            string rawData = await client.GetStringAsync("https://www.googleapis.com/userinfo/email?alt=json");

            var googleEmail = JsonConvert.DeserializeObject<GoogleEmail>(rawData);

            return googleEmail.Data.Email;
        }
    }
    public class GoogleEmail
    {
        public GoogleEmailData Data { get; set; }
    }
    public class GoogleEmailData
    {
        public string Email { get; set; }
    }
}
