/*
 * Declares Azure Mobile Services login: an async login against a MobileServiceClient, and storing,
 * reading and removing a MobileServiceUser in a secure store.
 */
using Microsoft.WindowsAzure.MobileServices;
using System.Threading.Tasks;

namespace Selsavia.Core.Interfaces
{
    public interface ILoginProvider
    {
        MobileServiceUser RetrieveTokenFromSecureStore();
        void StoreTokenInSecureStore(MobileServiceUser user);
        void RemoveTokenFromSecureStore();
        Task<MobileServiceUser> LoginAsync(MobileServiceClient client);
    }
}
