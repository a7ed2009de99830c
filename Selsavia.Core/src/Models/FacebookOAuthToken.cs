/*
 * Holds the single access-token string of one OAuth sign-in provider.
 */
namespace Selsavia.Core.Models
{
    public class FacebookOAuthToken
    {
        public string AccessToken { get; set; }
    }
}
