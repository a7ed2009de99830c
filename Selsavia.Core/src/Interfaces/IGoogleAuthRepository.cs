/*
 * Declares async calls that get a Google token and return a refreshed Xamarin.Auth Account.
 */
using System.Threading.Tasks;
using Selsavia.Core.Models;
using Xamarin.Auth;

namespace Selsavia.Core.Interfaces
{
    public interface IGoogleAuthRepository
    {
        Task<GoogleOAuthToken> GetGoogleToken();

        Task<Account> RefreshAccount(Account account);
    }
}
