/*
 * Declares async calls that get a Facebook token and return a refreshed Xamarin.Auth Account.
 */
using System.Threading.Tasks;
using Selsavia.Core.Models;
using Xamarin.Auth;

namespace Selsavia.Core.Interfaces
{
    public interface IFacebookAuthRepository
    {
        Task<FacebookOAuthToken> GetFacebookToken();

        Task<Account> RefreshAccount(Account account);
    }
}
