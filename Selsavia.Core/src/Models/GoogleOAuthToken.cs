/*
 * Holds the token type, access token and refresh token strings of an OAuth response.
 */
namespace Selsavia.Core.Models
{
    public class GoogleOAuthToken
    {
        public string TokenType { get; set; }
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
    }
}
