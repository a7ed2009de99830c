/*
 * Holds settable AuthId, AuthHeader, AuthToken and Error strings; two constants supply the strings
 * Username and Password.
 */
namespace Selsavia.CommonDatas
{
    public class AuthorizationResult
    {
        public const string Error_Username = "Username";
        public const string Error_Password = "Password";

        public string AuthId { get; set; }
        public string AuthHeader { get; set; }
        public string AuthToken { get; set; }
        public string Error { get; set; }
    }
}
